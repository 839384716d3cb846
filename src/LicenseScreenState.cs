namespace SOLMEVIO.Tools.LicensingUI;

/// <summary>What the status line shows; <see cref="FreeTier"/> only when the product has a free edition to settle for.</summary>
public enum LicenseScreenState
{
	/// <summary>
	/// No licence and no free edition; shown in the error colour.
	/// </summary>
	NotLicensed,
	Trial,
	Licensed,
	Expired,
	/// <summary>
	/// Shown in the normal colour rather than as an error.
	/// </summary>
	FreeTier
}
