using System;
using System.Collections;
using System.Xml.Serialization;

namespace ProfileManagement
{
	/// <summary>
	/// This class is used to Maintain all of SDSUsers. 
	/// </summary>
	[Serializable]
	public class SDSUserCollectionVersion3
	{
		private ArrayList m_lstUsers = null;

		/// <summary>
		/// The Constructor for this class
		/// </summary>
		public SDSUserCollectionVersion3()
		{
			m_lstUsers = new ArrayList();
		}

		/// <summary>
		/// Gets the user object associated with the Username
		/// </summary>
		/// <param name="strUserName">the username for the SDSUser object</param>
		/// <param name="strDomainName">the domain name for the SDSUser object</param>
		/// <param name="objUser_out">output parameter, the SDSUser object returned if success.</param>
		/// <returns>0 if failure, 1 if success</returns>
		public int GetUser(string strUserName, string strDomainName, out SDSUserVersion3 objUser_out)
		{
			objUser_out = null;
			int intResult = 0;

			bool bIsSid = false;
			string strSid = "";
			CAccountUtilities objAccountUtilities = new CAccountUtilities();
			// An account that resolves to a SID is matched by SID only, otherwise by name and
			// domain. Both comparisons ignore case.
			if(objAccountUtilities.IsValid(strUserName,strDomainName,out bIsSid,out strSid))
			{
				bool bExisted = false;
				// Returns the first match, so any duplicate entries after it are never found.
				foreach(SDSUserVersion3 objUser in m_lstUsers)
				{
					bExisted = false;
					if(bIsSid)
					{
						bExisted = (objUser.SID.ToLower() == strSid.ToLower());
					}
					else
					{
						bExisted = (objUser.Name.ToLower() == strUserName.ToLower() &&
							objUser.Domain.ToLower() == strDomainName.ToLower());
					}
					if (bExisted)
					{
						objUser_out = objUser;
						intResult = 1;
						break;
					}
				}
			}
			return intResult;
		}

		/// <summary>
		/// Deletes the user associated with the username
		/// </summary>
		/// <param name="strUserName">the username for the SDSUserVersion3 object to be deleted</param>
		/// <param name="strDomainName">the domain name for the SDSUserVersion3 object to be deleted</param>
		/// <returns>0 if failure, 1 if success</returns>
		public int DeleteUser(string strUserName, string strDomainName)
		{
			int intResult = 0;

			bool bIsSid = false;
			string strSid = "";
			CAccountUtilities objAccountUtilities = new CAccountUtilities();
			// Only the first match is removed. The loop breaks straight after Remove, which is
			// what keeps the enumerator from throwing on the changed list.
			if(objAccountUtilities.IsValid(strUserName,strDomainName,out bIsSid,out strSid))
			{
				bool bExisted = false;
				foreach(SDSUserVersion3 objUser in m_lstUsers)
				{
					bExisted = false;
					if(bIsSid)
					{
						bExisted = (objUser.SID.ToLower() == strSid.ToLower());
					}
					else
					{
						bExisted = (objUser.Name.ToLower() == strUserName.ToLower() &&
							objUser.Domain.ToLower() == strDomainName.ToLower());
					}
					if (bExisted)
					{
						m_lstUsers.Remove(objUser);
						intResult = 1;
						break;
					}
				}
			}
			return intResult;
		}

		/// <summary>
		/// Adds the user from the object to the list of users
		/// </summary>
		/// <param name="objUser">the SDSUserVersion3 object</param>
		/// <returns>0 if failure, 1 if success</returns>
		public int AddUser(SDSUserVersion3 objUser)
		{
			int intResult = 0;

			bool bIsSid = false;
			string strSid = "";
			CAccountUtilities objAccountUtilities = new CAccountUtilities();
			// No duplicate check is made, so adding the same account twice keeps both entries.
			if(objUser != null && objAccountUtilities.IsValid(objUser.Name,objUser.Domain,out bIsSid,out strSid))
			{
				m_lstUsers.Add(objUser);
				intResult = 1;
			}

			return intResult;
		}

		/// <summary>
		/// Gets a copy of the list of users
		/// </summary>
		/// <returns>0 if failure, 1 if success</returns>
		public int GetAllUsers(out ArrayList objlstUsers_out)
		{
			objlstUsers_out = new ArrayList();
			int intResult = 0;
			if(m_lstUsers.Count > 0)
			{
				foreach(SDSUserVersion3 objUser in m_lstUsers)
				{
					objlstUsers_out.Add(objUser);
				}
				intResult = 1;
			}

			return intResult;
		}
	}
}
