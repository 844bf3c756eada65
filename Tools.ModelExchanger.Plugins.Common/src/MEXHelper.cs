using System.Globalization;
using Parameters = Tools.ModelExchanger.Plugins.Common.Extensions.Parameters;

namespace Tools.ModelExchanger.Plugins.Common
{
    /// <summary>
    /// GUI static helper
    /// </summary>
    public static class MEXHelper
    {
        /// <summary>
        /// Chooses the host action from the flags. supportLink only matters for warnings. Empty or
        /// whitespace title and link are left out of the request.
        /// </summary>
        private static bool ShowMessage(bool warning, bool supportLink, string message, string title, string link)
        {
            Parameters values = new Parameters();
            if (!string.IsNullOrWhiteSpace(title))
            {
                values["Title"] = title;
            }
            if (!string.IsNullOrWhiteSpace(link))
            {
                values["HyperLink"] = link;
            }
            values["Message"] = message;

            return EventBus.Instance.DoControlAction(warning ? (supportLink ? "ShowWarningWithSupportLink" : "ShowWarning") : "ShowMessage", null, values, "");
        }

        public static bool ShowToast(string title, string message = "")
        {
            Parameters values = new Parameters();
            if (!string.IsNullOrWhiteSpace(title))
            {
                values["Title"] = title;
            }
            values["Message"] = message;

            return EventBus.Instance.DoControlAction("ShowToast", null, values, "");
        }


        public static bool ShowMessage(string message, string title, string link = null)
        {
            return ShowMessage(false, false, message, title, link);
        }

        public static bool ShowWarning(string message, string title, bool supportLink, string link = null)
        {
            return ShowMessage(true, supportLink, message, title, link);
        }

        /// <summary>
        /// Notifies ModelExchanger of converter running percentage
        /// should be called by plugin from constructor
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="pluginName"></param>
        public static void SetRunPercentage(int percentage, string pluginName)
        {
            Parameters values = new Parameters();
            values["PercentDone"] = percentage.ToString(CultureInfo.InvariantCulture);
            EventBus.Instance.DoPluginAction("SetRunPercentage", pluginName, values);
        }

        /// <summary>
        /// Creates a fancy pop up dialog which asks the user a question. 
        /// The dialog consists of a column layout with Title and QuesitonText in the first and the possible answers in the second one.
        /// The returned value is the index to the selected answer.
        /// </summary>
        /// <param name="title">Title of the dialog</param>
        /// <param name="question">The quesiton which will be asked</param>
        /// <param name="buttons">usually "Cancel,Yes,No" or "Cancel,Ignore" the primary button is the same as "Yes"</param>
        /// <param name="primaryIndex">Index of the primary button</param>
        /// <param name="cancelIndex">index of the cancel button</param>
        /// <returns></returns>
        public static int AskQuestion(string title, string question, string buttons, int primaryIndex, int cancelIndex)
        {
            var question_values = new Parameters
                {
                    { "Detail", title },
                    { "Question", question },
                    { "ButtonsText", buttons },
                    { "PrimaryIndex", primaryIndex.ToString(CultureInfo.InvariantCulture) },
                    { "CancelIndex", cancelIndex.ToString(CultureInfo.InvariantCulture) }
                };

            // -1 means the host did not handle the request. Otherwise the host is expected to
            // write "AnswerIndex" back into the same parameters.
            if (!EventBus.Instance.DoControlAction("AskQuestion", null, question_values, ""))
            {
                return -1;
            }
            else
            {
                return int.Parse(question_values["AnswerIndex"], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Set plugin Status in MEX UI
        /// Useful when a plugin is waiting for user input as part of a command, but isn't currently running anything.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="pluginName"></param>
        public static void SetStatus(PluginStatus status, string pluginName)
        {
            // A status without a mapping sends an empty action name.
            var action = status switch
            {
                PluginStatus.Completed => "SetStatusCompletedOK",
                PluginStatus.Failed => "SetStatusFailed",
                PluginStatus.Running => "SetStatusRunning",
                PluginStatus.Stopped => "SetStatusStopped",
                _ => string.Empty
            };

            EventBus.Instance.DoPluginAction(action, pluginName, null);
        }
    }
}
