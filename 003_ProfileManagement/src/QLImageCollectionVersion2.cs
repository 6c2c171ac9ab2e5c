using System;
using System.Collections.Generic;
using System.Collections;

namespace ProfileManagement
{
    /// <summary>
    /// Quick-login images keyed by URI, plus a custom data buffer.
    /// </summary>
    [Serializable]
    public class QLImageCollectionVersion2 : ICloneable
    {
        ArrayList m_lstQLImages;
        private CustomDataVersion2 m_objCustomData;

        public Int32 QLImagesCount
        {
            get
            {
                return m_lstQLImages.Count;
            }
        }

        public CustomDataVersion2 CustomBuffer
        {
            get
            {
                return m_objCustomData;
            }
            set
            {
                m_objCustomData = value;
            }
        }

        #region Constructor

        public QLImageCollectionVersion2()
        {
            m_lstQLImages = new ArrayList();
            m_objCustomData = new CustomDataVersion2();
        }

        #endregion

        #region GetHashCode

        public override int GetHashCode()
        {
            String strHashString = "";

            foreach (QLImageVersion2 objQLImage in m_lstQLImages)
            {
                // Image order changes the hash.
                strHashString += objQLImage.GetHashCode().ToString().ToLower();
            }

            strHashString += m_objCustomData.GetHashCode().ToString().ToLower();

            return strHashString.GetHashCode();
        }
        
        #endregion

        #region Clone
       
        /// <summary>
        /// A shallow clone: the new list holds the same image objects and the same custom buffer as
        /// this one.
        /// </summary>
        public object Clone()
        {
            QLImageCollectionVersion2 objClone = new QLImageCollectionVersion2();
            
            foreach (QLImageVersion2 objQLImage in m_lstQLImages)
            {
                objClone.m_lstQLImages.Add(objQLImage);
            }

            objClone.CustomBuffer = this.CustomBuffer;
            return objClone;
        }
        
        #endregion

        #region Set & Get QLImage
        
        /// <summary> This method finds the specified config item for QuickLogin
        /// and returns an QLImage with the search results.
        /// </summary>
        /// <param name="strQLImageUri">URI of Image.</param>
        /// <param name="objQLImage_out">QLImage with the search results will be placed here.</param>
        /// <returns>Returns a Int with search status.</returns>
        public Int32 GetQLImage(String strQLImageUri, out QLImageVersion2 objQLImage_out)
        {
            Int32 iIsFound = 0;
            objQLImage_out = null;
            if ((strQLImageUri != null) && (strQLImageUri != ""))
            {
                foreach (QLImageVersion2 objLockedItemTemp in m_lstQLImages)
                {
                    // Compares without regard to case, and the first match wins when URIs repeat.
                    if (objLockedItemTemp.QLImageUri.ToLower() == strQLImageUri.ToLower())
                    {
                        objQLImage_out = objLockedItemTemp;
                        iIsFound = 1;
                        break;
                    }
                }
            }
            return iIsFound;
        }
        /// <summary> This method deletes the specified QLImage for QuickLogin
        /// and returns an Int with the deletion results.
        /// </summary>
        /// <param name="strQLImageUri">URI of Image.</param>
        /// <returns>Returns a Int with deletion status.</returns>
        public Int32 DeleteQLImage(String strQLImageUri)
        {
            Int32 iIsDeleted = 0;

            if ((strQLImageUri != null) && (strQLImageUri != ""))
            {
                foreach (QLImageVersion2 objLockedItemTemp in m_lstQLImages)
                {
                    if (objLockedItemTemp.QLImageUri.ToLower() == strQLImageUri.ToLower())
                    {
                        // Safe only because the loop breaks right after removing; going on would
                        // make the enumerator throw.
                        m_lstQLImages.Remove(objLockedItemTemp);
                        iIsDeleted = 1;
                        break;
                    }
                }
            }
            return iIsDeleted;
        }
        /// <summary> This method adds the specified QLImage for QuickLogin
        /// if it is valid.
        /// </summary>
        /// <param name="objQLImage">QLImage to add.</param>
        /// <returns>Returns a Int with add status.</returns>
        public Int32 AddQLImage(QLImageVersion2 objQLImage)
        {
            Int32 iIsAdded = 0;

            // Images with a null or empty URI are rejected; a repeated URI is still added.
            if (IsValidQLImage(objQLImage) == 1)
            {
                m_lstQLImages.Add(objQLImage);
                iIsAdded = 1;
            }
            return iIsAdded;
        }
        /// <summary> This method gets All QLImage for QuickLogin
        /// and returns an ArrayList with the search results.
        /// </summary>
        /// <param name="lstQLImages_out">ArrayList with the search results will be placed here.</param>
        /// <returns>Returns a Int with search status.</returns>
        public Int32 GetAllQLImages(out ArrayList lstQLImages_out)
        {
            // The caller always gets a new list; the images in it are the same objects.
            lstQLImages_out = new ArrayList();
            Int32 iIsFound = 0;

            if (m_lstQLImages.Count > 0)
            {
                foreach (QLImageVersion2 objLockedItemTemp in m_lstQLImages)
                {
                    lstQLImages_out.Add(objLockedItemTemp);
                }
                iIsFound = 1;
            }
            return iIsFound;
        }
        #endregion

        #region Verify Function
        /// <summary> This method verifies the specified QLImage for QuickLogin.
        /// </summary>
        /// <param name="objQLImage">QLImage that needs to be verified,</param>
        /// <returns> 1 if valid, 0 otherwise.</returns>
        private Int32 IsValidQLImage(QLImageVersion2 objQLImage)
        {
            Int32 iIsValid = 0;

            // An image is valid when it is not null and its URI is not empty.
            if ((objQLImage != null) && (objQLImage.QLImageUri != null) && (objQLImage.QLImageUri != ""))
            {
                iIsValid = 1;
            }

            return iIsValid;
        }
        #endregion


    }
}
