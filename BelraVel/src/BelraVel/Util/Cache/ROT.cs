using System;
using System.Runtime.InteropServices;

namespace BelraVel.Util.Cache
{
    /// <summary>
    /// Registers objects in the COM Running Object Table, visible to other processes; CacheManager
    /// no longer hands this class out.
    /// </summary>
    [Obsolete("No inter process comminication is going to be held. Usage of CorridorCache class is advised")]
    class ROT : ICache
    {
		#region DLLImports

		/// <summary>
		/// Gets an interface pointer to the Running Object Table (ROT), a global table that
		/// can be accessed by all STA applications and services running on a workstation.
		/// </summary>
		/// <param name="reserved">Reserved for future use. Must be zero.</param>
		/// <returns></returns>
		[DllImport("ole32.dll", ExactSpelling=true, PreserveSig=false)]
		private static extern UCOMIRunningObjectTable GetRunningObjectTable(int reserved);
        
        /// <summary>
		/// Creates an item moniker from an application-supplied string using
		/// "!" as its delimiter.
		/// </summary>
		/// <param name="lpszDelim">
		/// The delimiter used as the first character of the returned data string.
		/// </param>
		/// <param name="lpszItem">The unique identifier of the object.</param>
		[DllImport("ole32.dll", ExactSpelling=true, CharSet=CharSet.Unicode, PreserveSig=false)]
		private static extern UCOMIMoniker CreateItemMoniker([In] string lpszDelim, [In] string lpszItem);

        /// <summary>
        /// Gets a pointer to an implementation of IBindCtx 
        /// (a bind context object) 
        /// that 
        /// stores information about a particular moniker-binding operation.
        /// </summary>
        /// <param name="reserved">Reserved for future use. Must be zero.</param>
        /// <returns>
        /// A pointer to an IBindCtx interface on the new bind context object.
        /// </returns>
        [DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false)]
        public static extern UCOMIBindCtx CreateBindCtx(int reserved);

		#endregion

        /// <summary>
        /// The keep-alive flag makes the table hold a strong reference to the registered object
        /// until it is revoked.
        /// </summary>
        const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 0x1;
        const int ROTFLAGS_ALLOWANYCLIENT         = 0x2;

        public ROT()
        {
        }

        #region ICache Members

        /// <summary>
        /// Any lookup failure is swallowed and yields null, the same result as an absent key.
        /// </summary>
        public object GetActiveObject(string ItemKey)
        {
            UCOMIMoniker iMonikerObject = ROT.CreateItemMoniker( "!", ItemKey );

            UCOMIRunningObjectTable rot = ROT.GetRunningObjectTable(0);
            Object iUnknownForObject = null;

            try
            {
                rot.GetObject(iMonikerObject, out iUnknownForObject);
            }
            catch
            {
            }
            finally
            {
                while (Marshal.ReleaseComObject(iMonikerObject) > 0) ;
                while (Marshal.ReleaseComObject(rot) > 0) ;
            }

            return iUnknownForObject; //this is object returned from ROT
        }

        /// <summary>
        /// Returns -1 when registration throws before a cookie is assigned; the exception still
        /// propagates after cleanup.
        /// </summary>
        public int Add(object RegObject, string ItemKey)
        {
            //Register an existing object instance for multiple clients.
            UCOMIRunningObjectTable iROT = null;
            UCOMIMoniker iMonikerObject = null;
            int cookieValue = -1;

            try
            {
                iROT = ROT.GetRunningObjectTable(0);
                iMonikerObject = ROT.CreateItemMoniker("!", ItemKey);

                iROT.Register(ROTFLAGS_REGISTRATIONKEEPSALIVE, RegObject, iMonikerObject, out cookieValue);
            }
            finally
            {
                // The loops release every runtime reference to the moniker and table, not just
                // one, so these wrappers cannot be reused after this method.
                if (iMonikerObject != null)
                    while (Marshal.ReleaseComObject(iMonikerObject) > 0);
                if (iROT != null)
                    while (Marshal.ReleaseComObject(iROT) > 0) ;
            }

            return cookieValue;
        }

        /// <summary>
        /// A zero cookie is treated as "nothing registered"; revoke failures are ignored.
        /// </summary>
        public void Remove(int cookie)
        {
            if (cookie == 0)
            {
                return;
            }

            UCOMIRunningObjectTable rot = null;
            try
            {
                //Get a pointer to the running object table
                rot = ROT.GetRunningObjectTable(0);
                rot.Revoke(cookie);
            }
            catch
            {
            }
            finally 
            {
                if (rot != null)
                    while (Marshal.ReleaseComObject(rot) > 0) ;
            }
        }

        #endregion
    }
}
