/*
 * Shows an About dialog with the assembly version, clickable text that opens a web page or bundled
 * text files through the shell, and Escape to close; launch failures appear in a warning box
 * instead of being thrown.
 */
namespace SelriVel;

using System.Windows;
using System.Windows.Input;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        this.InitializeComponent();
        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        this.VersionText.Text = version?.ToString(3) ?? "1.0.0";
        this.FeedbackLink.MouseLeftButtonUp += (_, _) => Open("https://devtools.example/contact");
        this.LicenseLink.MouseLeftButtonUp += (_, _) => this.OpenDocument("LICENSE");
        this.EulaLink.MouseLeftButtonUp += (_, _) => this.OpenDocument("EULA.txt");
        this.NoticesLink.MouseLeftButtonUp += (_, _) => this.OpenDocument("THIRD-PARTY-NOTICES.txt");
        this.PreviewKeyDown += (_, e) => { if (e.Key == Key.Escape) this.Close(); };
    }

    private void OpenDocument(string fileName)
    {
        // Bundled documents are looked up in the application's base folder and must exist there
        // before launching.
        var path = System.IO.Path.Combine(AppContext.BaseDirectory, fileName);
        if (!System.IO.File.Exists(path)) { MessageBox.Show(this, fileName + " is not next to the application.", "Lorvimex DeveloperTools", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
        Open(path);
    }

    private static void Open(string target)
    {
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true }); }
        catch (Exception ex) { MessageBox.Show(ex.Message, "Lorvimex DeveloperTools", MessageBoxButton.OK, MessageBoxImage.Warning); }
    }
}
