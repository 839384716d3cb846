namespace SOLMEVIO.Tools.LicensingUI;

/// <summary>The product's licence screen wording and switches, with defaults.</summary>
public sealed class LicenseScreenOptions
{
	/// <summary>Optional text shown above the licence details, or null for none.</summary>
	public string? Intro { get; set; }

	/// <summary>Title of the trial group.</summary>
	public string TrialTitle { get; set; } = "Try it free for {days} days";

	/// <summary>Label of the trial button.</summary>
	public string TrialButton { get; set; } = "Start free {days}-day trial";

	/// <summary>The note under the trial e-mail box.</summary>
	public string TrialNote { get; set; } =
		"Your email is required to start a trial. We'll also use it to send you news and offers about {product} - you can unsubscribe at any time.";

	/// <summary>Says a licence is single-machine; empty for none.</summary>
	public string MachineNote { get; set; } = "A license is bound to the first computer that activates it.";

	/// <summary>Says a licence file can be downloaded from the customer account for offline activation.</summary>
	public string OfflineNote { get; set; } =
		"No internet on this computer? Download a license file from your account on the SOLMEVIO website, then import it here.";

	/// <summary>The privacy / interest sentence of the About and privacy group, or null for none.</summary>
	public string? Disclosure { get; set; }

	/// <summary>Shows the licence details block.</summary>
	public bool ShowLicenseDetails { get; set; } = true;

	/// <summary>Asks before a paid licence is replaced.</summary>
	public bool ConfirmBeforeReplacingLicense { get; set; }

	/// <summary>
	/// Shown after a successful key activation.
	/// </summary>
	public string ActivatedMessage { get; set; } = "License activated. Thank you!";

	/// <summary>
	/// Shown after a successful licence-file import.
	/// </summary>
	public string ImportedMessage { get; set; } = "License imported. Thank you!";

	/// <summary>
	/// Shown after a trial starts successfully.
	/// </summary>
	public string TrialStartedMessage { get; set; } = "Your free trial has started.";

	/// <summary>
	/// Substitutes {product} and {days}; a {days} it cannot fill (no trial) becomes <paramref name="noDays"/>.
	/// </summary>
	internal static string Fill(string text, string product, int days, string noDays)
	{
		// A {days} token with no trial length (zero or less) replaces the whole text with noDays.
		// With days 14, "Start free {days}-day trial" becomes "Start free 14-day trial"; with days
		// 0 it becomes the fallback.
		return days <= 0 && text.Contains("{days}")
			? noDays
			: text.Replace("{product}", product).Replace("{days}", days.ToString());
	}
}
