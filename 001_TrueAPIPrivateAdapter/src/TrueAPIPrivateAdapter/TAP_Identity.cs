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
	/// A method, as C# allows no conversion from the base class; it wraps the existing identity
	/// in a new TAP_Identity object on every use.
	/// </summary>
	public static TAP_Identity op_Implicit(TA_Identity ta_Identity)
	{
		return new TAP_Identity(ta_Identity);
	}

	/// <summary>
	/// Writes a property as UTF-8 text at the given security level.
	/// </summary>
	public unsafe void SetProperty(TA_Identity_Property property, string value, TA_Secure_Level level = TA_Secure_Level.TA_Secure_Medium)
	{
		sbyte[] bytes = new TA_String(value ?? "");
		TrueAPIAdapter.NativeAPI.TA_Identity id;
		id.Handle = m_Handle;
		short err;
		fixed (sbyte* p = bytes)
		{
			err = NativeAPI.Module1.TA_Id_SetProperty(&id, level, property, p, bytes.Length);
		}
		if (err < 0)
			throw new TA_Exception(err);
	}

	/// <summary>
	/// Deletes a property; a missing one throws TA_Exception (NoEntry).
	/// </summary>
	public unsafe void DeleteProperty(TA_Identity_Property property)
	{
		TrueAPIAdapter.NativeAPI.TA_Identity id;
		id.Handle = m_Handle;
		short err = NativeAPI.Module1.TA_Id_DeleteProperty(&id, property);
		if (err < 0)
			throw new TA_Exception(err);
	}

	public unsafe void Delete()
	{
		TrueAPIAdapter.NativeAPI.TA_Identity id;
		id.Handle = m_Handle;
		short err = NativeAPI.Module1.TA_Id_Delete(&id);
		if (err < 0)
			throw new TA_Exception(err);
	}
}
