// Stand-in for the maker's WinFormsKit theming library, which is not to be had here: only the text
// roles that LicensePanel sets, each a plain ForeColor.
namespace SOLMEVIO.Tools.WinFormsKit;

/// <summary>What a piece of text means, which decides its colour.</summary>
public enum TextRole
{
	Normal,
	Muted,
	Success,
	Warning,
	Error
}

/// <summary>Colours controls by their text role.</summary>
public static class ThemeApplier
{
	/// <summary>Sets the control's text colour for <paramref name="role"/>.</summary>
	public static void SetRole(Control control, TextRole role) => control.ForeColor = role switch
	{
		TextRole.Muted => SystemColors.GrayText,
		TextRole.Success => Color.Green,
		TextRole.Warning => Color.DarkOrange,
		TextRole.Error => Color.Red,
		_ => SystemColors.ControlText
	};
}
