/*
 * Presents a set of local developer utilities behind a navigation panel: a nav click either shows
 * the dashboard or rebuilds the tool area for the chosen tool. BuildTool discards the previous
 * tool's controls and registers each new TextBox and ComboBox under a string key in _fields and
 * _choices, and the tool actions read their inputs back by those keys. Every action button goes
 * through Run, which clears the status, turns any exception into an "Error:" message with empty
 * output, and shows "Completed." when the action set no status of its own. Helper methods convert
 * XML to nested dictionaries, decode JWT segments and hash files, while the remaining handlers
 * copy or clear output, open a single About window and filter the nav buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace SelriVel;

public partial class MainWindow : Window
{
    private string _activeTool = "Dashboard";
    /// <summary>
    /// Keys are valid only for the tool currently built; Get returns "" for a missing key, while
    /// indexing _choices with a missing key throws, which Run reports as an error.
    /// </summary>
    private readonly Dictionary<string, TextBox> _fields = new();
    private readonly Dictionary<string, ComboBox> _choices = new();

    public MainWindow() => InitializeComponent();

    private void Nav_Click(object sender, RoutedEventArgs e)
    {
        // Only buttons carrying a string Tag switch tools; any other sender is ignored.
        if (sender is not Button { Tag: string tool }) return;
        _activeTool = tool;
        Dashboard.Visibility = tool == "Dashboard" ? Visibility.Visible : Visibility.Collapsed;
        ToolHost.Visibility = tool == "Dashboard" ? Visibility.Collapsed : Visibility.Visible;
        PageTitle.Text = tool == "Dashboard" ? "Developer Tools Dashboard" : tool;
        PageSubtitle.Text = tool == "Dashboard"
            ? "A collection of useful utilities for developers"
            : "Runs locally on your Windows PC. Your input is not uploaded.";
        // Clicking the already active tool still rebuilds it, which resets its inputs and output.
        if (tool != "Dashboard") BuildTool(tool);

        foreach (var child in NavPanel.Children.OfType<Button>())
        {
            // Tag is an object, so Equals compares it by value with the tool name; exactly the
            // matching button is highlighted.
            var selected = Equals(child.Tag, tool);
            child.Background = selected ? Brushes.DodgerBlue : Brushes.Transparent;
            child.Foreground = selected ? Brushes.White : Brushes.Gainsboro;
        }
    }

    private void BuildTool(string tool)
    {
        // Both dictionaries are cleared along with the controls so actions can never read boxes
        // left over from the previous tool.
        ToolControls.Children.Clear();
        OutputBox.Clear();
        StatusText.Text = "";
        _fields.Clear();
        _choices.Clear();
        ToolDescription.Text = tool switch
        {
            "JSON Formatter" => "Paste JSON to validate, pretty-print or minify it.",
            "XML to JSON" => "Convert an XML document into a JSON representation.",
            "JWT Decoder" => "Decode a JSON Web Token locally. This does not validate its signature.",
            "GUID Generator" => "Generate standard GUID identifiers.",
            "Regex Tester" => "Test a .NET regular expression against sample text.",
            "Base64 Encoder" => "Encode UTF-8 text to Base64 or decode Base64 to text.",
            "Hash Generator" => "Generate SHA-256 or SHA-512 hashes from text.",
            "Cron Helper" => "A lightweight five-field cron expression explainer (minute hour day month weekday).",
            "File Checksum" => "Calculate a file hash and optionally compare it with an expected checksum.",
            _ => ""
        };

        // A tool name with no case here gets an empty description and no controls.
        switch (tool)
        {
            case "JSON Formatter":
                AddInput("json", "JSON input", 220);
                // JsonDocument.Parse throws on invalid JSON, so "Valid JSON." is set only after
                // parsing succeeded; serializing the document writes it back out, indented or
                // compact.
                AddAction("Format JSON", () => { var doc = JsonDocument.Parse(Get("json")); OutputBox.Text = JsonSerializer.Serialize(doc, new JsonSerializerOptions { WriteIndented = true }); StatusText.Text = "Valid JSON."; });
                AddAction("Minify JSON", () => { var doc = JsonDocument.Parse(Get("json")); OutputBox.Text = JsonSerializer.Serialize(doc); StatusText.Text = "Valid JSON."; });
                break;
            case "XML to JSON":
                AddInput("xml", "XML input", 220);
                // A successful XDocument.Parse requires a root element, so Root is non-null here;
                // the root's own name is not in the output, only its converted content.
                AddAction("Convert to JSON", () => { var xml = XDocument.Parse(Get("xml")); OutputBox.Text = JsonSerializer.Serialize(ToObject(xml.Root!), new JsonSerializerOptions { WriteIndented = true }); });
                break;
            case "JWT Decoder":
                AddInput("jwt", "JWT token", 120);
                AddAction("Decode JWT", DecodeJwt);
                break;
            case "GUID Generator":
                AddChoice("format", "Format", "D (xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx)", "N (32 digits)", "B ({...})", "P ((...))");
                AddInput("count", "Number to generate (1–500)", 35, "10");
                AddAction("Generate GUIDs", GenerateGuids);
                break;
            case "Regex Tester":
                AddInput("pattern", "Regular expression pattern", 55);
                AddInput("sample", "Sample text", 150);
                AddChoice("options", "Options", "None", "IgnoreCase", "Multiline", "Singleline");
                AddAction("Test expression", TestRegex);
                break;
            case "Base64 Encoder":
                AddInput("base64", "Text or Base64 input", 160);
                AddChoice("mode", "Operation", "Encode text", "Decode Base64");
                // Index 0 encodes, any other index decodes; invalid Base64 makes FromBase64String
                // throw, which Run reports.
                AddAction("Run", () => { var value = Get("base64"); OutputBox.Text = _choices["mode"].SelectedIndex == 0 ? Convert.ToBase64String(Encoding.UTF8.GetBytes(value)) : Encoding.UTF8.GetString(Convert.FromBase64String(value)); });
                break;
            case "Hash Generator":
                AddInput("hashtext", "Text to hash", 120);
                AddChoice("algorithm", "Algorithm", "SHA256", "SHA512");
                // Output is lowercase hex: 64 characters for SHA-256 and 128 for SHA-512.
                AddAction("Generate hash", () => { var bytes = Encoding.UTF8.GetBytes(Get("hashtext")); var hash = _choices["algorithm"].SelectedIndex == 0 ? SHA256.HashData(bytes) : SHA512.HashData(bytes); OutputBox.Text = Convert.ToHexString(hash).ToLowerInvariant(); });
                break;
            case "Cron Helper":
                AddInput("cron", "Cron expression (minute hour day month weekday)", 50, "*/15 9-17 * * 1-5");
                AddAction("Explain expression", ExplainCron);
                break;
            case "File Checksum":
                // Built by hand instead of with AddInput so the path box is read-only and paired
                // with a Browse button; it is still registered as "filepath" so Get can read it.
                var stack = new StackPanel { Orientation = Orientation.Horizontal };
                TextBox path = new() { Name = "filepath", Width = 570, Height = 38, IsReadOnly = true, AcceptsReturn = false };
                _fields["filepath"] = path;
                Button browse = new() { Content = "Browse…", Margin = new Thickness(8, 0, 0, 0), Background = Brushes.LightSteelBlue };
                // ShowDialog returns a nullable bool, so only an explicit true updates the path;
                // cancelling keeps the previous one.
                browse.Click += (_, _) => { var dialog = new Microsoft.Win32.OpenFileDialog(); if (dialog.ShowDialog() == true) path.Text = dialog.FileName; };
                stack.Children.Add(path); stack.Children.Add(browse); ToolControls.Children.Add(stack);
                AddChoice("filealgo", "Algorithm", "SHA256", "SHA512");
                AddInput("expected", "Expected checksum (optional)", 55);
                AddAction("Calculate checksum", CalculateFileHash);
                break;
        }
    }

    private void AddInput(string key, string label, double height, string initial = "")
    {
        ToolControls.Children.Add(new TextBlock { Text = label, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 5), Foreground = Brushes.DimGray });
        // Enter is accepted only in boxes taller than 60, so short fields such as count (35), cron
        // (50) and pattern (55) stay single-line.
        TextBox box = new() { Text = initial, Height = height, AcceptsReturn = height > 60, TextWrapping = TextWrapping.Wrap, FontFamily = new FontFamily("Consolas") };
        _fields[key] = box;
        ToolControls.Children.Add(box);
    }

    private void AddChoice(string key, string label, params string[] items)
    {
        ToolControls.Children.Add(new TextBlock { Text = label, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 5), Foreground = Brushes.DimGray });
        // Starting at index 0 ensures every action finds a selection; the actions map
        // SelectedIndex to meaning, so item order here must match them.
        ComboBox combo = new() { ItemsSource = items, SelectedIndex = 0, Height = 34, Width = 360, HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(6) };
        _choices[key] = combo;
        ToolControls.Children.Add(combo);
    }

    private void AddAction(string caption, Action action)
    {
        var button = new Button { Content = caption, Background = Brushes.DodgerBlue, Foreground = Brushes.White, Margin = new Thickness(0, 14, 8, 0), HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 140 };
        button.Click += (_, _) => Run(action);
        ToolControls.Children.Add(button);
    }

    /// <summary>
    /// Returns "" rather than throwing when the key is not registered for the current tool.
    /// </summary>
    private string Get(string key) => _fields.TryGetValue(key, out var box) ? box.Text : "";

    private void Run(Action action)
    {
        // The status is cleared first, so "Completed." is shown only when this action left it
        // blank. Any exception clears the output and reports its message instead.
        StatusText.Text = "";
        try { action(); if (string.IsNullOrWhiteSpace(StatusText.Text)) StatusText.Text = "Completed."; }
        catch (Exception ex) { OutputBox.Text = ""; StatusText.Text = "Error: " + ex.Message; }
    }

    private static object ToObject(XElement element)
    {
        var children = element.Elements().ToList();
        if (children.Count == 0)
        {
            if (!element.HasAttributes) return element.Value;
            return new Dictionary<string, object?>
            {
                ["@attributes"] = element.Attributes().ToDictionary(a => a.Name.LocalName, a => (object?)a.Value),
                ["#text"] = element.Value
            };
        }

        var dict = new Dictionary<string, object?>();
        foreach (var group in children.GroupBy(c => c.Name.LocalName))
        {
            var items = group.Select(ToObject).ToList();
            dict[group.Key] = items.Count == 1 ? items[0] : items;
        }
        if (element.HasAttributes) dict["@attributes"] = element.Attributes().ToDictionary(a => a.Name.LocalName, a => (object?)a.Value);
        // Only the first text node counts, trimmed, and whitespace-only text is skipped; later
        // text in mixed content is ignored, whereas leaf values above are kept untrimmed.
        if (!string.IsNullOrWhiteSpace(element.Nodes().OfType<XText>().FirstOrDefault()?.Value)) dict["#text"] = element.Nodes().OfType<XText>().First().Value.Trim();
        return dict;
    }

    private void DecodeJwt()
    {
        var token = Get("jwt").Trim();
        // Only the header and payload segments are decoded; the signature segment, and any further
        // segments, are ignored.
        var parts = token.Split('.');
        if (parts.Length < 2) throw new FormatException("A JWT must contain at least a header and payload.");
        var header = DecodePart(parts[0]);
        var payload = DecodePart(parts[1]);
        OutputBox.Text = "HEADER\n" + PrettyJson(header) + "\n\nPAYLOAD\n" + PrettyJson(payload);
        StatusText.Text = "Decoded only. Signature and claims have not been verified.";
    }

    private static string DecodePart(string part)
    {
        // Converts base64url to standard Base64 and restores padding: a 10-character segment gets
        // (4 - 2) % 4 = 2 '=' characters, an 8-character one gets 0. A length of 1 mod 4 receives
        // 3 and still fails in FromBase64String.
        string value = part.Replace('-', '+').Replace('_', '/');
        value = value.PadRight(value.Length + (4 - value.Length % 4) % 4, '=');
        return Encoding.UTF8.GetString(Convert.FromBase64String(value));
    }

    /// <summary>
    /// Throws when the decoded segment is not JSON, so Run reports it as an error.
    /// </summary>
    private static string PrettyJson(string s) => JsonSerializer.Serialize(JsonDocument.Parse(s), new JsonSerializerOptions { WriteIndented = true });

    private void GenerateGuids()
    {
        // Non-numeric input and values such as 0 or 501 are rejected before any GUID is generated.
        if (!int.TryParse(Get("count"), out var count) || count is < 1 or > 500) throw new ArgumentException("Enter a count from 1 to 500.");
        // Indexes follow the item order given in BuildTool; index 0 and anything unexpected fall
        // back to "D".
        var format = _choices["format"].SelectedIndex switch { 1 => "N", 2 => "B", 3 => "P", _ => "D" };
        OutputBox.Text = string.Join(Environment.NewLine, Enumerable.Range(0, count).Select(_ => Guid.NewGuid().ToString(format)));
    }

    private void TestRegex()
    {
        RegexOptions options = _choices["options"].SelectedIndex switch
        {
            1 => RegexOptions.IgnoreCase,
            2 => RegexOptions.Multiline,
            3 => RegexOptions.Singleline,
            _ => RegexOptions.None
        };
        // Note the argument order: the sample is the input and the pattern second. An invalid
        // pattern throws ArgumentException, and only one option can be applied at a time.
        var matches = Regex.Matches(Get("sample"), Get("pattern"), options);
        var sb = new StringBuilder($"Matches: {matches.Count}\n\n");
        foreach (Match m in matches) sb.AppendLine($"Index {m.Index}, Length {m.Length}: {m.Value}");
        OutputBox.Text = sb.ToString();
    }

    private void ExplainCron()
    {
        var fields = Get("cron").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (fields.Length != 5) throw new FormatException("Use exactly five fields: minute hour day-of-month month day-of-week.");
        string[] names = ["Minute", "Hour", "Day of month", "Month", "Day of week"];
        // Each field is printed beside its left-aligned 15-character name without validating its
        // syntax.
        OutputBox.Text = string.Join(Environment.NewLine, fields.Select((v, i) => $"{names[i],-15} {v}")) +
            "\n\nSpecial syntax:\n*  any value\n,  list of values\n-  range\n/  step value\n\n" +
            "Example: */15 9-17 * * 1-5 = every 15 minutes during 9 AM–5 PM, Monday–Friday (cron dialects may vary).";
        StatusText.Text = "Basic field breakdown only; next-run calculation and dialect validation are not included.";
    }

    private void CalculateFileHash()
    {
        string path = Get("filepath");
        // An empty or cleared path fails this check, so a file must be chosen first.
        if (!System.IO.File.Exists(path)) throw new System.IO.FileNotFoundException("Select an existing file.");
        using var stream = System.IO.File.OpenRead(path);
        // Only one branch runs, so the stream is read exactly once.
        string hash = _choices["filealgo"].SelectedIndex == 0
            ? Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant()
            : Convert.ToHexString(SHA512.HashData(stream)).ToLowerInvariant();
        string expected = Get("expected").Trim();
        OutputBox.Text = $"File: {path}\nAlgorithm: {_choices["filealgo"].SelectedItem}\nChecksum: {hash}";
        if (!string.IsNullOrWhiteSpace(expected))
        {
            // Case-insensitive because the computed hash is lowercase while an expected value may
            // be uppercase; the expected value is only trimmed, so inner spaces cause a mismatch.
            bool match = string.Equals(hash, expected, StringComparison.OrdinalIgnoreCase);
            OutputBox.Text += $"\n\nExpected checksum match: {match}";
            StatusText.Text = match ? "Checksum matches." : "Checksum does not match.";
        }
    }

    private void About_Click(object sender, RoutedEventArgs e)
    {
        // Reuses an open About window instead of opening a second one.
        var existing = Application.Current.Windows.OfType<AboutWindow>().FirstOrDefault();
        if (existing is not null) existing.Activate();
        else new AboutWindow { Owner = this }.Show();
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        // With empty output nothing is copied and the status stays as it was.
        if (!string.IsNullOrEmpty(OutputBox.Text)) { Clipboard.SetText(OutputBox.Text); StatusText.Text = "Output copied."; }
    }

    private void Clear_Click(object sender, RoutedEventArgs e) { OutputBox.Clear(); StatusText.Text = ""; }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Guards against the handler running before NavPanel or SearchBox has been assigned during
        // XAML loading.
        if (NavPanel is null || SearchBox is null) return;
        var filter = SearchBox.Text.Trim();
        foreach (var child in NavPanel.Children.OfType<Button>())
            child.Visibility = string.IsNullOrEmpty(filter) || (child.Tag?.ToString() ?? child.Content?.ToString() ?? "")
                .Contains(filter, StringComparison.OrdinalIgnoreCase) ? Visibility.Visible : Visibility.Collapsed;
    }
}
