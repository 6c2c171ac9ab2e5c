using TrueAPIAdapter;

namespace TrueAPIPrivateAdapter;

public class TAP_Identity : TA_Identity
{
	public TAP_Identity(TA_Identity ta_Identity)
		: base(ta_Identity)
	{
	}

	public TAP_Identity(ref uint ta_Handle)
		: base(ref ta_Handle)
	{
	}

	/// <summary>
	/// The implicit conversion wraps the existing identity in a new TAP_Identity object on every
	/// use.
	/// </summary>
	public static implicit operator TAP_Identity(TA_Identity ta_Identity)
	{
		TAP_Identity tAP_Identity = new TAP_Identity(ta_Identity);
		return tAP_Identity;
	}
}
