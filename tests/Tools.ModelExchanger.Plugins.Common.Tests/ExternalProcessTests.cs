/*
 * Runs real programs (seq, sh, sleep, echo) through ExternalProcess and checks the ExitCode,
 * Output and Errors of each run's result, along with the exit and error events. Each run is
 * awaited with a timeout, so a process that hangs fails the test instead of blocking it. Together
 * the tests cover long output, several runs in a row on one object, cancelling, starting a new run
 * while one is still going, and a start that fails.
 */
using Xunit;

namespace Tools.ModelExchanger.Plugins.Common.Tests;

public class ExternalProcessTests
{
    [Fact]
    public async Task Run_LongOutputThenRunsInARow_AreEachCapturedToTheLastLine()
    {
        var process = new ExternalProcess();
        // 50000 lines is enough output that losing the end of the stream would show up in the
        // last-line check and in the line count.
        var result = await process.Run("seq", new List<string> { "1", "50000" }).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(0, result.ExitCode);
        // Trimming the trailing newlines and adding exactly one back makes the check hold however
        // many newlines end the output.
        Assert.EndsWith("\n49999\n50000\n", result.Output.TrimEnd('\n') + "\n");
        Assert.Equal(50000, result.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);

        // Once a run has been awaited, the same object is idle and the next run is its own, even
        // while a subscriber still handles the previous exit. The wait blocks, so this test goes
        // on at once when the task completes.
        process.OnProcessExit += (_, _) => Thread.Sleep(200);
        for (var i = 0; i < 2; i++)
        {
            var run = process.Run("sh", new List<string> { "-c", "\"sleep 0.1; echo run" + i + "\"" });
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(0, run.Result.ExitCode);
            Assert.Equal("run" + i, run.Result.Output.TrimEnd('\n'));
        }
    }

    [Fact]
    public async Task Run_FailingCommand_ReportsErrorsAndExitCode()
    {
        var process = new ExternalProcess();
        var errors = new List<string>();
        // The event gives each stderr line without its newline, while result.Errors keeps
        // "oops\n".
        process.OnErrorAdded += (_, e) => errors.Add(e.Text);

        var result = await process.Run("sh", new List<string> { "-c", "\"echo done; echo oops >&2; exit 3\"" }).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(3, result.ExitCode);
        Assert.Equal("oops\n", result.Errors);
        Assert.StartsWith("done\n", result.Output);
        Assert.Equal(new[] { "oops" }, errors);
    }

    [Fact]
    public async Task CancelOrANewRun_KillsTheProcessAndCompletesItsRun()
    {
        var process = new ExternalProcess();
        var exits = 0;
        process.OnProcessExit += (_, _) => Interlocked.Increment(ref exits);
        // sleep 30 runs well past the test's waits, so only Cancel can end it in time.
        var run = process.Run("sleep", new List<string> { "30" });

        await process.Cancel();
        var result = await run.WaitAsync(TimeSpan.FromSeconds(10));

        // A killed run completes with exit code -1 instead of throwing.
        Assert.Equal(-1, result.ExitCode);
        // The short delay lets the exit handler run before the count is checked; the exit event
        // comes exactly once.
        await Task.Delay(200);
        Assert.Equal(1, exits);

        // A run started while the previous one is still going ends that one and reports its own.
        var first = process.Run("sleep", new List<string> { "30" });
        var second = await process.Run("sh", new List<string> { "-c", "\"echo second\"" }).WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(-1, (await first.WaitAsync(TimeSpan.FromSeconds(10))).ExitCode);
        Assert.Equal("second", second.Output.TrimEnd('\n'));
        Assert.Equal(0, second.ExitCode);
    }

    [Fact]
    public async Task Run_AfterAFailedStart_StartsItsOwnProcess()
    {
        var process = new ExternalProcess();
        // A program that cannot be found makes the awaited Run throw Win32Exception.
        await Assert.ThrowsAsync<System.ComponentModel.Win32Exception>(() => process.Run("no-such-program", new List<string>()));

        var result = await process.Run("echo", new List<string> { "after" }).WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal("after", result.Output.TrimEnd('\n'));
        Assert.Equal(0, result.ExitCode);
    }
}
