/*
 * Wraps exports of a native library for loading spreadsheet tables, case tables, model settings,
 * property calculations and external model lists, and turns the object results it returns into
 * System.Array, string and double values for callers. The table loaders send file and sheet names
 * as blocks of zero-terminated bytes and read row and column names back from 256-byte buffers. The
 * table loaders and both settings loaders run under one static lock shared by every instance; the
 * other calls go to the library without it. Calculator handles kept in a synchronized table are
 * released by ClearCalculators, which the finalizer also calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.ManagedLIB
{
	public class ConnectToLib
	{
		/// <summary>
		/// Slot size per name used when sizing the byte blocks; convert2ByteArrays adds one byte
		/// per slot for the terminator.
		/// </summary>
		private const int MaxConfigStrLength = 500;

		#region DLL Calls

		/// <summary>
		/// The out object parameter is marshalled as a VARIANT, and the wrappers cast it to
		/// System.Array; rowName and colName are buffers the native side fills with zero-terminated
		/// names.
		/// </summary>
		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern int LoadExcelTable(string strName, string strModel, 
			int nSheets, byte[] fileList, byte[] sheetList,			
			out object data, byte[] rowName, byte[] colName);
		
		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern int LoadSingleExcelTable(string strName, string strFile, 
			string strSheet, int nType,
			out object data, byte[] rowName, byte[] colName);

		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern int LoadCaseTable(string strFile, string strSheet, 
			out object data, byte[] rowName, byte[] colName);
		
		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern void CleanUpTableRead();
		
		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool LoadModelSettings(string strModelFile, out object strSettings);
		
		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool LoadSettingValue(string strModelFile, string strSettingName,
			out object sValue);

		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool GetNonDefaultModelSettings(string strModelFile, string strName,
			out object sSetting);
		
		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool GetPropertyArgs(string strPropertyName, string strExpression, 
			double[] startRanges, double[] endRanges, 
			out object sArgs, out object sRange, out object eRange);

		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool GetPropertyResult(string strPropertyName, string strExpression, 
			double[] dArgs, out object dValue);

		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr GetPropertyCalculator(string strPropertyName, string strExpression);

		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern bool ReleasePropertyCalculator(IntPtr calculator);

		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool CalcPropertyResult(out IntPtr calculator, string strPropertyName, string strExpression, 
			double[] dArgs, out object dValue);
		
		[DllImport("PimsModelDataLib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool GetExternalModels(string sModelFile, out object sName, 
			out object sPath, out object sType,
			out object sSuppressed, out object sVariables);
		#endregion

		#region Table Functions
		/// <summary>
		/// sheetList must be a two-dimensional array with one row per sheet: column 0 holds the
		/// file and column 1 the sheet name. For two rows "a.xls"/"S1" and "b.xls"/"S2", nSheets is
		/// 2 and each list becomes a 1002-byte block.
		/// </summary>
		public int LoadExcelTable(string strTableName, string strModelFile, 
			object sheetList, ref System.Array data, ref string rowName, ref string colName)
		{
            // Get sheet list into arrays
            System.Array arrSheets = (System.Array)sheetList;
            int nSheets = arrSheets.GetLength(0);

            string[] arrFiles = new string[nSheets];
            string[] arrTables = new string[nSheets];
            byte[] tempFiles = new byte[nSheets * MaxConfigStrLength];
            byte[] tempTables = new byte[nSheets * MaxConfigStrLength];
            for (int i = 0; i < nSheets; i++)
            {
                arrFiles[i] = (string)arrSheets.GetValue(i, 0);
                arrTables[i] = (string)arrSheets.GetValue(i, 1);
            }
            // These calls replace the buffers allocated above with blocks laid out by
            // convert2ByteArrays.
            convert2ByteArrays(nSheets, arrFiles, out tempFiles);
            convert2ByteArrays(nSheets, arrTables, out tempTables);

			object objData;
			byte[] rowNameBuf = new byte[256];
			byte[] colNameBuf = new byte[256];
			int result;

			// The lock serializes this call with the other table and settings loads across all
			// instances.
			lock(lockObj)
				result = LoadExcelTable(strTableName, strModelFile, 
				nSheets,
				tempFiles, tempTables,
				out objData, rowNameBuf, colNameBuf);

			// A null result stays null; a value that is not an array makes the cast throw.
			data = (System.Array)objData;
			if(rowNameBuf != null)
				rowName = StringGet(rowNameBuf);
			if(colNameBuf != null)
				colName = StringGet(colNameBuf);

			return result;
		}

		public int LoadSingleExcelTable(string strTableName, string strTableFile, 
			string strTableSheet, int nTableType,
			ref System.Array data, ref string rowName, ref string colName)
		{
			object objData;
			byte[] rowNameBuf = new byte[256];
			byte[] colNameBuf = new byte[256];
			int result;

			lock(lockObj)
				result = LoadSingleExcelTable(strTableName, strTableFile, strTableSheet, 
				nTableType, out objData, rowNameBuf, colNameBuf);

			data = (System.Array)objData;
			if(rowNameBuf != null)
				rowName = StringGet(rowNameBuf);
			if(colNameBuf != null)
				colName = StringGet(colNameBuf);


			return result;
		}


		public int LoadCaseTable(string strTableFile, string strTableSheet, 
			ref System.Array data, ref string rowName, ref string colName)
		{
			object objData;
			byte[] rowNameBuf = new byte[256];
			byte[] colNameBuf = new byte[256];
			int result;

			lock(lockObj)
				result = LoadCaseTable(strTableFile, strTableSheet, 
				out objData, rowNameBuf, colNameBuf);

			data = (System.Array)objData;
			if(rowNameBuf != null)
				rowName = StringGet(rowNameBuf);
			if(colNameBuf != null)
				colName = StringGet(colNameBuf);


			return result;
		}

		
		/// <summary>
		/// Maps each byte to the char with the same code and stops at the first zero byte; a buffer
		/// with no zero is read in full, so at most 256 chars come back.
		/// </summary>
		private string StringGet(byte[] byteStr)
		{
			StringBuilder str = new StringBuilder(256);
			for(int i = 0; i < byteStr.Length; i++)
			{
				char ch = Convert.ToChar(byteStr[i]);
				if(ch == '\0')
					break;
				str.Append(ch);
			}
			return str.ToString();
		}

		/// <summary>
		/// Passes straight through to the library, without taking the lock.
		/// </summary>
		public void CleanUpExcelRead()
		{
			CleanUpTableRead();
		}

		#endregion Table Functions
		
		#region Settings Functions
		public bool LoadSettings(string strModelFile, ref System.Array sSettings)
		{
			
			object objSettings;
			bool result;

			lock(lockObj)
				result = LoadModelSettings(strModelFile, out objSettings);

			sSettings = (System.Array)objSettings;
			return result;
		}

		/// <summary>
		/// The library's success flag is dropped; if no value comes back, Convert.ToString returns
		/// an empty string.
		/// </summary>
		public string LoadSetting(string strModelFile, string strSettingName)
		{
			object value;
			lock(lockObj)
				LoadSettingValue(strModelFile, strSettingName, out value);
			return Convert.ToString(value);
		}

		/// <summary>
		/// Unlike the loaders above, this call does not take the lock.
		/// </summary>
		public bool GetNonDefaultSettings(string strModelFile, string strName, ref object sSetting)
		{
			object o;
			bool bSuccess = GetNonDefaultModelSettings(strModelFile, strName, out o);
			sSetting = o;
			return bSuccess;
		}

		/// <summary>
		/// sArgs receives the argument array; sRange and eRange receive the two range bounds, and a
		/// null bound becomes 0.
		/// </summary>
		public bool GetPropertyArgs(string strPropertyName, string strExpression, 
			double[] startRanges, double[] endRanges, 
			ref System.Array sArgs, ref double sRange, ref double eRange)
		{

			object objArgs, objMin, objMax;
			bool bSuccess = GetPropertyArgs(strPropertyName, strExpression, 
				startRanges, endRanges, out objArgs, out objMin, out objMax);

			sArgs = (System.Array)objArgs;
			sRange = Convert.ToDouble(objMin);
			eRange = Convert.ToDouble(objMax);

			return bSuccess;
		}

        /// <summary>
        /// ClearCalculators casts each value to IntPtr, so entries must hold native calculator
        /// handles.
        /// </summary>
        private System.Collections.Hashtable propCalcTable = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());

		public bool GetPropertyValue(string strPropertyName, string strExpression, 
			double[] dArgs, ref double dValue)
		{
			object objValue;
			bool bSuccess = GetPropertyResult(strPropertyName, strExpression, 
				dArgs, out objValue);

            // A null result converts to 0, so check the returned flag before trusting dValue.
            dValue = Convert.ToDouble(objValue);

			return bSuccess;
		}

		/// <summary>
		/// The library fills five arrays; each is handed back to the matching ref parameter.
		/// </summary>
		public bool GetExternalModels(string strModelFile, 
			ref System.Array sName, ref System.Array sPath, ref System.Array dType, 
			ref System.Array bSuppressed, ref System.Array sVariables)
		{
			object objName,	objPath, objType, objSuppressed, objVariables;
			bool bSuccess = GetExternalModels(strModelFile, 
				out objName, out objPath, out objType, out objSuppressed,
				out objVariables);


			sName = (System.Array)objName;
			sPath = (System.Array)objPath;
			dType = (System.Array)objType;
			bSuppressed = (System.Array)objSuppressed;
			sVariables = (System.Array)objVariables;
			return bSuccess;
			
		}
		#endregion Settings Functions

		#region Private Functions

		//function used to create a byte array 
		public void convert2ByteArrays(int numItems, 
            string[] stringItems, out byte[] tempBuf)
		{
			// array initialized to 0 bytes
			tempBuf = new byte[numItems * (MaxConfigStrLength + 1)];
			// j is one write position running across the whole block, so strings are packed back
			// to back. For "ab" and "c" the block starts with 'a','b',0,'c',0 and the rest stays
			// zero.
			int j = 0;
			for (int i = 0; i < numItems; i++)
			{
				for(int k=0; k<stringItems[i].Length; k++)
				{
					char ch = Convert.ToChar(stringItems[i][k]);
					// The cast keeps only the low 8 bits of each char, so chars above 255 do not
					// round-trip.
					tempBuf[j++] = (byte) ch;
				}
				tempBuf[j++] = 0; // terminate the individual strings with NULL
			}
		}
		#endregion Private Functions

		#region Data Members
		/// <summary>
		/// Static, so one lock guards the library for every ConnectToLib in the process.
		/// </summary>
		internal static Object lockObj = new System.Object();

		#endregion
        
        /// <summary>
        /// Releases any handles still in propCalcTable when the object is collected.
        /// </summary>
        ~ConnectToLib()
        {
            ClearCalculators();
        }
        public void ClearCalculators()
        {
            foreach (System.Collections.DictionaryEntry cur in propCalcTable)
            {
                ReleasePropertyCalculator((IntPtr)cur.Value);
            }

            // Emptying the table after release means a later call, such as from the finalizer,
            // does not free the same handles again.
            propCalcTable.Clear();
        }
    }
}
