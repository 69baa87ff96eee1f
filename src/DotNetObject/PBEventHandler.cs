/*
 * Keeps a table, in EventManager, from registration IDs to native object handles, and raises host
 * events by calling TriggerPBEvent, a function exported by a native library. Registration must
 * happen before triggering; an unknown ID gives -52. A handle of 0 from EventManager counts as no
 * registration.
 */
namespace DotNetCoreInvoker.DotNetObject
{
	using DotNetCoreInvoker.Common;
	using DotNetCoreInvoker.Context;
	using System;
	using System.Runtime.InteropServices;

	public class PBEventHandler
	{
		[DllImport("pbdotnet.dll", EntryPoint = "TriggerPBEvent", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern int TriggerPBEvent(ulong nNativeObject, [MarshalAs(UnmanagedType.LPWStr)] string strRegisterID, [MarshalAs(UnmanagedType.LPWStr)] string strEventName, [MarshalAs(UnmanagedType.LPWStr)] string strEventParam, ref IntPtr pReturn);

		public void Release()
		{
		}

		public int RegisterObject(ulong nRealObject, ulong nNativeObject, string strRegisterID)
		{
			int iReturnIndex = -51;
			// An ID that is already registered is not replaced; the method returns -51.
			ulong lpPBEventObject = EventManager.Get(strRegisterID);
			if (lpPBEventObject == 0)
			{
				if (!EventManager.Set(strRegisterID, nNativeObject))
				{
					iReturnIndex = -5;
				}
				else
				{
					iReturnIndex = 1;
				}
			}

			return iReturnIndex;
		}

		public int UnRegisterObject(string strRegisterID)
		{
			int iReturnIndex = -52;
			bool bResult = EventManager.Remove(strRegisterID);
			if (bResult)
			{
				iReturnIndex = 1;
			}

			return iReturnIndex;
		}

		/// <summary>
		/// Returns -52 for an unregistered ID, otherwise the native function's result. strReturn is
		/// "" unless the native side supplies a string.
		/// </summary>
		public int TriggerEvent(string strRegisterID, string strEventName, string strEventParam, ref string strReturn)
		{
			strReturn = ""; 
			int iReturnIndex = -1;
			ulong pEventNativeObject = EventManager.Get(strRegisterID);

			if (pEventNativeObject != 0)
			{
				// The native side receives a pointer to an empty BSTR by ref and may replace it.
				// The pointer left there after the call is read back as the event's return text.
				IntPtr pReturn = Marshal.StringToBSTR(strReturn);
				
				iReturnIndex = TriggerPBEvent(pEventNativeObject, strRegisterID, strEventName, strEventParam, ref pReturn);
				strReturn = Marshal.PtrToStringAuto(pReturn);
			}
			else
			{
				iReturnIndex = -52;
			}

			return iReturnIndex;
		}
	}
}
