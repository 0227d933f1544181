/*
 * Sends unhandled exceptions from the UI thread, other threads and unobserved tasks to a
 * size-capped log file, and shows UI-thread errors in a message box. ErrorLog serializes file
 * writes under one lock, then notifies Reported subscribers.
 */
namespace SelriVel;

using System.Windows;

public partial class App
{
    /// <summary>
    /// Set while the error box is open, so an exception raised while that box pumps messages is
    /// logged but not shown again.
    /// </summary>
    private bool showingError;

    protected override void OnStartup(StartupEventArgs e)
    {
        // Registered before base.OnStartup so exceptions thrown from Startup handlers are covered
        // too.
        AppDomain.CurrentDomain.UnhandledException += (_, args) => { if (args.ExceptionObject is Exception ex) ErrorLog.Write("Unhandled background exception", ex); };
        TaskScheduler.UnobservedTaskException += (_, args) => { ErrorLog.Write("Unobserved task exception", args.Exception); args.SetObserved(); };
        this.DispatcherUnhandledException += this.OnUnhandledException;
        base.OnStartup(e);
    }

    private void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // Marking the exception handled keeps the application running instead of ending it.
        e.Handled = true;
        ErrorLog.Write("Unhandled UI exception", e.Exception);
        if (this.showingError) return;
        this.showingError = true;
        try
        {
            MessageBox.Show(e.Exception.Message + "\n\nDetails were saved to:\n" + ErrorLog.FilePath, "Lorvimex DeveloperTools", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            this.showingError = false;
        }
    }
}

public static class ErrorLog
{
    private const long MaxBytes = 1_000_000;
    private static readonly object Gate = new();
    public static readonly string Folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SelriVel");
    public static readonly string FilePath = System.IO.Path.Combine(Folder, "error.log");
    public static event Action<string, Exception>? Reported;

    public static void Write(string context, Exception ex)
    {
        try
        {
            lock (Gate)
            {
                System.IO.Directory.CreateDirectory(Folder);
                // Past 1,000,000 bytes the log is deleted and started fresh rather than trimmed,
                // so older entries are lost.
                if (System.IO.File.Exists(FilePath) && new System.IO.FileInfo(FilePath).Length > MaxBytes) System.IO.File.Delete(FilePath);
                System.IO.File.AppendAllText(FilePath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] thread {Environment.CurrentManagedThreadId} - {context}{Environment.NewLine}{ex}{Environment.NewLine}{Environment.NewLine}");
            }
        }
        catch { }
        // Runs outside the lock; exceptions from logging and from subscribers are swallowed so
        // reporting an error never throws.
        try { Reported?.Invoke(context, ex); } catch { }
    }
}
