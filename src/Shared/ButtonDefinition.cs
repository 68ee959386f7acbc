/*
 * Holds one button's settings; unset values default to Custom type, width 100, visible, and no
 * shortcut key.
 */
namespace LanneVia.Sync.WinForms.Shared;

public class ButtonDefinition
{
	public string Name { get; set; }
	public string Text { get; set; }
	public ButtonType Type { get; set; } = ButtonType.Custom;
	public Image Icon { get; set; }
	public int Width { get; set; } = 100;
	public bool Visible { get; set; } = true;
	public EventHandler ClickHandler { get; set; }
	public Keys ShortcutKey { get; set; } = Keys.None;
}
