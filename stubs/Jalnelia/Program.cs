// Stand-in for the game client Jalnelia.exe: one window at the WIDTH x HEIGHT that the launcher
// wrote into metin2.cfg in the working folder, showing that file. Closing it exits with 0.
var text = File.Exists("metin2.cfg") ? File.ReadAllText("metin2.cfg") : "";
var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
foreach (var line in text.Split('\n'))
{
    var pair = line.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
    if (pair.Length == 2) values[pair[0]] = pair[1].Trim();
}
int Value(string key, int fallback) => values.TryGetValue(key, out var v) && int.TryParse(v, out var n) ? n : fallback;
Application.Run(new Form
{
    Text = "Jalnelia", ClientSize = new Size(Value("WIDTH", 800), Value("HEIGHT", 600)), StartPosition = FormStartPosition.CenterScreen,
    Controls = { new Label { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter } }
});
