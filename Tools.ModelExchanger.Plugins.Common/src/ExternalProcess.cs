using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Tools.ModelExchanger.Plugins.Common
{
  public class ExternalProcess
  {
    private readonly ReaderWriterLockSlim errorsBuilderSync = new ReaderWriterLockSlim();
    private StringBuilder errorsBuilder = new StringBuilder();

    private readonly ReaderWriterLockSlim outputBuilderSync = new ReaderWriterLockSlim();
    private StringBuilder outputBuilder = new StringBuilder();

    private Process _process;

    /// <summary>
    /// Completes the task of the current Run; Cancel, a following Run and the Exited handler lock
    /// it, so only one of them reports the end of a run.
    /// </summary>
    private TaskCompletionSource<Result> _completion;

    public event EventHandler<ExternalProcessEventArgs> OnOutputAdded;

    public event EventHandler<ExternalProcessExitEventArgs> OnProcessExit;

    public string Output
    {
      get
      {
        try
        {
          outputBuilderSync.EnterReadLock();
          return outputBuilder.ToString();
        }
        finally
        {
          outputBuilderSync.ExitReadLock();
        }
      }
    }

    public event EventHandler<ExternalProcessEventArgs> OnErrorAdded;

    public string Errors
    {
      get
      {
        try
        {
          errorsBuilderSync.EnterReadLock();
          return errorsBuilder.ToString();
        }
        finally
        {
          errorsBuilderSync.ExitReadLock();
        }
      }
    }

    /// <summary>
    /// Kills the running process, completes the task Run returned and raises OnProcessExit with
    /// the given result, or with the collected text and exit code -1 when none is given; does
    /// nothing when no process is running or its exit has already been reported.
    /// </summary>
    public async Task Cancel(Result? result = null)
    {
      await Task.Run(() =>
      {
        var process = _process;
        var completion = _completion;
        if (process != null)
        {
          lock (completion)
          {
            if (completion.Task.IsCompleted)
            {
              return;
            }
            process.Kill();
            result ??= new Result
            {
              Output = Output,
              Errors = Errors,
              ExitCode = -1
            };
            completion.SetResult(result.Value);
          }
          process.Dispose();
          _process = null;
          OnProcessExit?.Invoke(this, new ExternalProcessExitEventArgs(result.Value));
        }
      });
    }

    public Task<Result> Run(string executable, List<string> arguments)
    {
      // The task completes once, when the new process exits or when it is cancelled;
      // continuations run apart from the completing thread, which may hold the lock.
      var tcs = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);

      // A still-running process is killed and its own run reported as terminated (exit code -1),
      // unless its exit has been reported already; it is replaced below.
      var previous = _process;
      if (previous != null)
      {
        var terminationResult = new Result
        {
          Output = Output,
          Errors = Errors,
          ExitCode = -1
        };

        var previousCompletion = _completion;
        lock (previousCompletion)
        {
          if (!previousCompletion.Task.IsCompleted)
          {
            previous.Kill();
            previousCompletion.SetResult(terminationResult);
            OnProcessExit?.Invoke(this, new ExternalProcessExitEventArgs(terminationResult));
          }
        }
      }

      // Fresh builders are swapped in, and the handlers below write to this run's builders only,
      // so text from an earlier run never appears in this run's Output or Errors.
      var output = outputBuilder = new StringBuilder();
      var errors = errorsBuilder = new StringBuilder();

      _process = new Process
      {
        StartInfo =
        {
          FileName = executable,
          WorkingDirectory = Path.GetDirectoryName(executable),
          Arguments = string.Join(" ", arguments),
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardError = true
        }
      };

      // Exited only fires because EnableRaisingEvents is set; the result is built before disposal,
      // so ExitCode and the collected text are still readable. An exit already reported (a
      // cancelled run, or a task completed for a previous process) is not reported again.
      var process = _process;
      _completion = tcs;
      _process.Exited += (sender, e) =>
      {
        Result? result = null;
        lock (tcs)
        {
          if (!tcs.Task.IsCompleted)
          {
            // Exited can come before the redirected streams have been read to their end; this
            // wait returns once the last line has been received.
            process.WaitForExit();
            result = new Result
            {
              Output = Output,
              Errors = Errors,
              ExitCode = process.ExitCode
            };
          }

          // Clearing the field lets the next Run or Cancel treat this instance as idle; it is
          // cleared before the task completes, so a Run that awaited it starts a run of its own.
          process.Dispose();
          if (_process == process)
          {
            _process = null;
          }

          if (result != null)
          {
            tcs.SetResult(result.Value);
          }
        }

        if (result != null)
        {
          OnProcessExit?.Invoke(this, new ExternalProcessExitEventArgs(result.Value));
        }
      };

      _process.OutputDataReceived += (sender, e) =>
      {
        try
        {
          outputBuilderSync.EnterWriteLock();
          // A null Data line is still appended as an empty line, so Output can end with an extra
          // newline.
          output.Append($"{e.Data}\n");
        }
        finally
        {
          // Subscribers are notified after the write lock is released, so a handler that reads
          // Output does not block on this lock.
          outputBuilderSync.ExitWriteLock();
          OnOutputAdded?.Invoke(this, new ExternalProcessEventArgs(e.Data ?? string.Empty));
        }
      };

      _process.ErrorDataReceived += (sender, e) =>
      {
        try
        {
          errorsBuilderSync.EnterWriteLock();
          // Unlike output, empty or null error lines are dropped and raise no event.
          if (!string.IsNullOrEmpty(e.Data))
          {
            errors.Append($"{e.Data}\n");
          }
        }
        finally
        {
          errorsBuilderSync.ExitWriteLock();
          if (!string.IsNullOrEmpty(e.Data))
          {
            OnErrorAdded?.Invoke(this, new ExternalProcessEventArgs(e.Data));
          }
        }
      };

      // Asynchronous reading must begin after Start; until then the redirected streams are not
      // read. Exit is watched for only once reading has begun, so a process that ends at once is
      // still read to its end (a process already gone raises Exited as soon as it is watched).
      try
      {
        _process.Start();
      }
      catch
      {
        // A process that could not start is dropped, so the next Run or Cancel finds this
        // instance idle.
        _process.Dispose();
        _process = null;
        throw;
      }
      _process.BeginOutputReadLine();
      _process.BeginErrorReadLine();
      _process.EnableRaisingEvents = true;

      return tcs.Task;
    }

    public struct Result
    {
      public string Output { get; set; }
      public string Errors { get; set; }
      public int ExitCode { get; set; }
    }

    public class ExternalProcessEventArgs : EventArgs
    {
      /// <summary>
      /// Hides EventArgs.Empty so the shared instance carries an empty Text.
      /// </summary>
      public static readonly new ExternalProcessEventArgs Empty = new ExternalProcessEventArgs();

      public string Text { get; set; }

      public ExternalProcessEventArgs()
      {
        Text = "";
      }

      public ExternalProcessEventArgs(string text)
      {
        Text = text;
      }
    }

    public class ExternalProcessExitEventArgs : EventArgs
    {
      public static readonly new ExternalProcessExitEventArgs Empty = new ExternalProcessExitEventArgs();

      public Result Result { get; set; }

      public ExternalProcessExitEventArgs()
      {
        // A default exit reports empty text and exit code -1, the same code used for termination
        // and cancelling.
        Result = new Result { Output = "", Errors = "", ExitCode = -1 };
      }

      public ExternalProcessExitEventArgs(Result result)
      {
        Result = result;
      }
    }
  }
}
