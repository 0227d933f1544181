/*
 * Checks that ErrorLog.Write saves the context and exception to its file, reports them through the
 * Reported event, and survives an oversized log or a throwing handler. Before each test the log
 * file is deleted and the test subscribes a handler that records "context: message".
 */
namespace SelriVel.Tests;

using Xunit;

public class ErrorLogTests : IDisposable
{
    // ErrorLog fixes its folder on first use, so ApplicationData (XDG_CONFIG_HOME on Linux) is
    // pointed at a temporary folder before that, and no real user's log is touched.
    static ErrorLogTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);

    private readonly List<string> reported = new();

    public ErrorLogTests()
    {
        // Each test deletes the log file just below, so this stops the run unless the path lies
        // under the temporary folder.
        if (!ErrorLog.FilePath.StartsWith(Path.GetTempPath())) throw new InvalidOperationException("ErrorLog points at a real user's folder.");
        Directory.CreateDirectory(ErrorLog.Folder);
        File.Delete(ErrorLog.FilePath);
        // xUnit creates a new instance for each test, and Dispose unsubscribes, so handlers don't
        // pile up on the static event.
        ErrorLog.Reported += this.Record;
    }

    public void Dispose() => ErrorLog.Reported -= this.Record;

    private void Record(string context, Exception ex) => this.reported.Add(context + ": " + ex.Message);

    [Fact]
    public void WriteLogsContextAndExceptionAndRaisesReported()
    {
        ErrorLog.Write("Unhandled UI exception", new InvalidOperationException("boom"));

        var text = File.ReadAllText(ErrorLog.FilePath);
        Assert.Contains("Unhandled UI exception", text);
        Assert.Contains("System.InvalidOperationException: boom", text);
        Assert.Equal(["Unhandled UI exception: boom"], this.reported);
    }

    [Fact]
    public void LogPastTheCapIsDeletedBeforeTheNextEntry()
    {
        // One character past a million, so the existing file is over the cap; any "xxx" left after
        // Write means it was appended to instead of deleted.
        File.WriteAllText(ErrorLog.FilePath, new string('x', 1_000_001));

        ErrorLog.Write("Unobserved task exception", new TimeoutException("late"));

        var text = File.ReadAllText(ErrorLog.FilePath);
        Assert.DoesNotContain("xxx", text);
        Assert.Contains("Unobserved task exception", text);
    }

    [Fact]
    public void ThrowingReportedHandlerDoesNotEscapeWrite()
    {
        // The test passes only if Write still returns normally and the entry is in the file
        // despite this handler throwing.
        Action<string, Exception> failing = (_, _) => throw new InvalidOperationException("handler");
        ErrorLog.Reported += failing;
        try
        {
            ErrorLog.Write("Unhandled background exception", new Exception("first"));
        }
        finally
        {
            ErrorLog.Reported -= failing;
        }

        Assert.Contains("Unhandled background exception", File.ReadAllText(ErrorLog.FilePath));
    }
}
