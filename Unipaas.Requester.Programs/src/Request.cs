/*
 * Wraps a native requester library through P/Invoke to build, fill, send and end one service
 * request, which the native side tracks by an integer handle. A derived class gets the handle from
 * a protected constructor, either by parsing a request string or by building a broker service
 * request. Arguments and named variables are converted from .NET objects into an Argument struct
 * and added to that handle. Execute sends the request and either stores the returned message ID or
 * throws RequestException with the native error text. Dispose, or the finalizer, then ends the
 * native request, and a flag stops it from being ended twice.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Unipaas.Requester.Programs
{
	public abstract class Request : IDisposable
	{
		/// <summary>
		/// Passed as the priority by the three-argument constructor. The named levels below run
		/// from 0 to 9.
		/// </summary>
		public const sbyte RQ_USE_DEFAULT_PRIORITY	= -1;
        public const sbyte RQ_MIN_PRIORITY = 0;

        public const sbyte LOWEST = 0;
        public const sbyte LOW = 2;
		public const sbyte NORMAL = 4; 
        public const sbyte HIGH = 6;
        public const sbyte HIGHEST = 9; 

		/// <summary>
		/// Flags are bit values combined with OR. For example, the synchronous constructor passes
		/// 0x400 | 0x4000 = 0x4400.
		/// </summary>
		public const int RQ_REQ_FLAG_NONE	= 0;
		public const int RQ_REQ_FLAG_WAIT	= 0x400;
		public const int RQ_REQ_FLAG_HTTP	= 0x1000;
		public const int RQ_REQ_FLAG_RET_VAL = 0x4000;
		public const int RQ_REQ_FLAG_WEBS	= 0x10000;

		public const long RQ_DEFAULT_TIMEOUT	= 10;
		public const int	NO_SESSION_CNT		= 0;
		public const double NO_CTX_ID			= -1;
        public const long RQTCP_BLOCKING        = 2147483000;

		/// <summary>
		/// Passed as the middleware code by both service-request constructors.
		/// </summary>
		public const sbyte RQ_MDLWR_BROKER	= 1;
		public const sbyte RQ_ATTR_ALPHA	= 1;
		public const sbyte RQ_ATTR_NUMERIC	= 4;
		public const sbyte RQ_ATTR_NUMERIC_FLOAT = 5;
		public const sbyte RQ_ATTR_NUMERIC_DOUBLE = 6;
		public const sbyte RQ_ATTR_LOGICAL	= 7;
		public const sbyte RQ_ATTR_NULL		= 8;
		public const sbyte RQ_ATTR_UNICODE	= 9;
		public const sbyte RQ_ATTR_NUMERIC_ULONG_8BYTES	= 17;
		public const sbyte RQ_ATTR_NUMERIC_LONG_8BYTES	= 18;
		public const sbyte RQ_ATTR_NOT_MODIFIED = 21;
		public const sbyte RQ_ATTR_NOT_EXPENDED = 22;

		public const sbyte RQ_ATTR_BINARY = 3;
		public const sbyte RQ_ATTR_BINARY_ATTACHMENT = 10;
		public const sbyte RQ_ATTR_BINARY_JAVA_OBJECT = 11;
		
		public const bool	SUCCESSFULL		= true;
		public const int	REQUESTER_NOT_INITIALIZED = -99999;

		public const int	UNABLE_TO_LOAD_REQUESTER_LIBARY = -1;
		public const int	UNKNOWN = -10000;
		public const int RQGNRC_ERR_APP_IN_USE = -104;
		public const int RQGNRC_ERR_APP_NOT_FOUND = -103;
		public const int RQGNRC_ERR_APPNAME_REQUIRED = -113;
		public const int RQGNRC_ERR_PRGNAME_REQUIRED = -114;

		public const int RQMRB_INF_APP_IN_USE = -42;
		public const int RQMRB_INF_APP_NOT_FOUND = -41;

		public const string DEFAULT_MSG_SRVR	= "4000";

        /// <summary>
        /// AddArgument treats a return of 1 as acceptance.
        /// </summary>
        [DllImport("mgrqgnrc.dll", EntryPoint="dotNetExp_MGReqAddArg")]
        protected static extern int dotNetExp_MGReqAddArg(	int req,
															 ref Argument pArgItem);

        [DllImport("mgrqgnrc.dll", EntryPoint="dotNetExp_MGReqBuildServiceRequest")]
        protected static extern int dotNetExp_MGReqBuildServiceRequest(
									sbyte      mdlwrCode,
									double     ctxId,
									int        nSessionCnt,
									[MarshalAs(UnmanagedType.LPStr)] string sAppname,
									[MarshalAs(UnmanagedType.LPStr)] string sPrgname,
									sbyte      sbPriority,
									int        flags,
									[MarshalAs(UnmanagedType.LPStr)] string sUsername,
									[MarshalAs(UnmanagedType.LPStr)] string sPassword,
									[MarshalAs(UnmanagedType.LPStr)] string sResultFileName,
									int		   nBrokerTimeout,
									int		   nRequesterTimeout,
									[MarshalAs(UnmanagedType.LPStr)] string sClientHost
									);

		/// <summary>
		/// Execute treats a zero nRC as success. ipMsgID is a buffer that the caller allocates and
		/// the native side fills with the message ID.
		/// </summary>
		[DllImport("mgrqgnrc.dll", EntryPoint="dotNetExp_MGReqExecuteRequest")]
		protected static extern void dotNetExp_MGReqExecuteRequest(
									int hReq,
									string sMsgSrvr,
									string sUsername,
									string sPassword,
									string sAltMsgSrvr,
									string sAltUsername,
									string sAltPassword,
									ref int nRC,
									ref int nReasonCode,
									out double ctxId,
									out int    nSessionCnt,
									ref nint   ipMsgID,
									out uint   unResultsCnt,
									out int    nRuntimeRetCode,
									out int    nDbmsRetCode,
									out string sDbmsText
									);

		[DllImport("mgrqgnrc.dll", EntryPoint="dotNetExp_MGReqEndRequest")]
		protected static extern void dotNetExp_MGReqEndRequest(
									int hReq
									);

		[DllImport("mgrqgnrc.dll", EntryPoint="dotNetExp_MGReqCleanup")]
		protected static extern int dotNetExp_MGReqCleanup();

		[DllImport("mgrqgnrc.dll", EntryPoint="dotNetExp_MGReqBuildRequestFromString")]
		protected static extern int dotNetExp_MGReqBuildRequestFromString(
									[MarshalAs(UnmanagedType.LPStr)] string sRequestString, 
									[MarshalAs(UnmanagedType.LPStr)] string sDelimitStart, 
									[MarshalAs(UnmanagedType.LPStr)] string sDelimitEnd
									);

		[DllImport("mgrqgnrc.dll", EntryPoint="dotNetExp_MGReqAddVar")]
		protected static extern int dotNetExp_MGReqAddVar(
									int hReq, 
									[MarshalAs(UnmanagedType.LPStr)] string varName, 
									ref Argument argItem
									);
		
		/// <summary>
		/// The native side writes at most unMaxLen bytes into the buffer at sErrorTextPtr.
		/// getErrorText passes 300.
		/// </summary>
		[DllImport("mgrqgnrc.dll", EntryPoint="dotNetExp_MGReqGetErrorText")]
		protected static extern void dotNetExp_MGReqGetErrorText(
									int nReasonCode, 
									[MarshalAs(UnmanagedType.Bool)] bool bDetailed, 
									ref nint sErrorTextPtr, 
									uint unMaxLen
									);

		/// <summary>
		/// Holds the valueType of each argument the native side accepted, in the order added.
		/// Variables are not recorded here.
		/// </summary>
		protected ArrayList m_alArgTypes;

		/// <summary>
		/// Set by the constructors and passed to every native call on this request. The
		/// parameterless constructor leaves it 0.
		/// </summary>
		protected int		m_nReqHandle;
		
		protected bool		m_bRequestExecuted;

		protected bool		m_bRequestExecEnded;
		
		public string			m_sMessageID;		

		/// <summary>
		/// Makes Dispose a no-op after the first call, including when the finalizer calls it later.
		/// </summary>
		protected bool m_bDisposedOf;

		protected Request()
		{
			m_bRequestExecuted = false;	
			m_bRequestExecEnded= false;
			m_bDisposedOf		= false;
			m_alArgTypes		= new ArrayList();
		}
		
		/// <summary>
		/// Allocates a 300-byte unmanaged buffer, lets the native side fill it, reads it as ANSI
		/// text, then frees it.
		/// </summary>
		protected void getErrorText(int nReasonCode, bool bDetailed, out string sErrorText)
		{
			nint outText = Marshal.AllocCoTaskMem(300);

			dotNetExp_MGReqGetErrorText(nReasonCode, bDetailed, ref outText, 300);

			sErrorText = Marshal.PtrToStringAnsi(outText);
			Marshal.FreeCoTaskMem(outText);
		}

		protected Request(
			string sRequest
			) : this()
		{
			// The request text is parsed with "-/" as the start delimiter and "," as the end
			// delimiter.
			m_nReqHandle = dotNetExp_MGReqBuildRequestFromString(
				sRequest, 
				"-/",
				",");
		}

		protected Request(
			string sAppName,
			string sProgName,
			bool   bSynchronous
			) : this()
		{
			// Synchronous requests add the wait flag, and the return-value flag is always set.
			int nOpt = (bSynchronous)?  RQ_REQ_FLAG_WAIT: RQ_REQ_FLAG_NONE;

			// Sends empty user name and password, null result file and client host, and zero
			// broker and requester timeouts.
			m_nReqHandle = dotNetExp_MGReqBuildServiceRequest(
				RQ_MDLWR_BROKER,
				NO_CTX_ID,
				NO_SESSION_CNT,
				sAppName,
				sProgName,
				RQ_USE_DEFAULT_PRIORITY,
				nOpt | RQ_REQ_FLAG_RET_VAL,
				"",
				"",
				null,
				0,
				0,
				null);
		}


		protected Request(
			string sAppName,
			string sProgName,
			sbyte  btPriority,
			int    nFlags,
			string sUserName,
			string sPassword,
			string sResultFileName,
			int	 nBrokerTimeOut,
			int	 nRequesterTimeOut
			) : this()
		{
			// nFlags is passed unchanged, so the return-value flag is set only if the caller
			// includes it.
			m_nReqHandle = dotNetExp_MGReqBuildServiceRequest(
				RQ_MDLWR_BROKER,
				NO_CTX_ID,
				NO_SESSION_CNT,
				sAppName,
				sProgName,
				btPriority,
				nFlags,
				sUserName,
				sPassword,
				sResultFileName,
				nBrokerTimeOut,
				nRequesterTimeOut,
				null);
		}

		public string sMessageID
		{
			get
			{
				return m_sMessageID;
			}
			set
			{
				m_sMessageID = value;
			}
		}

		/// <summary>
		/// Ends the native request on the first call only. GC.SuppressFinalize is not called, so
		/// the finalizer still runs, but it finds the flag set and does nothing.
		/// </summary>
		public void Dispose()
		{
			if (!m_bDisposedOf)
			{
				endExecute();
				m_bDisposedOf = true;
			}
		}

		~Request()
		{
			Dispose();
		}

		private string MGReqGetErrorText(int rc, bool bDetailed, string tmp_log_buf, uint tmp_log_buflen)
		{
			return "";
		}

		/// <summary>
		/// tWhatever leads strings to be sent as Unicode and DateTime values to be sent as a time.
		/// </summary>
		public void AddArgument(object argument)
		{
			AddArgument(argument, EArgType.tWhatever);
		}

		public void AddArgument(object argument, EArgType argType)
		{
			Argument argItem = convertObjectToMGArgument(argument, argType);

			int rc = dotNetExp_MGReqAddArg(m_nReqHandle, ref argItem);

			// Any other return leaves m_alArgTypes unchanged and raises no error.
			if (rc == 1)
			{
				m_alArgTypes.Add(argItem.valueType);
			}
		}

		public void AddVariable(
			Variable var
			)
		{
			AddVariable(var.name, var.value);
		}

		public void AddVariable(
			Variable var,
			EArgType argType
			)
		{
			AddVariable(var.name, var.value, argType);
		}

		public void AddVariable(
			string sVarName, 
			object argument
			)
		{
			AddVariable(sVarName, argument, EArgType.tWhatever);
		}

		public void AddVariable(
			string sVarName, 
			object argument, 
			EArgType argType
			)
		{
			Argument argItem = convertObjectToMGArgument(argument, argType);

			// The native return value is not checked, and the type is not added to m_alArgTypes.
			dotNetExp_MGReqAddVar(m_nReqHandle, sVarName, ref argItem);
		}

		/// <summary>
		/// Chooses the field and byte length by the runtime type of entity. A null entity, or a
		/// type not listed (for example float or short), returns a default Argument. A null entity
		/// with tBLOB passes the first test but matches no branch, so it also returns a default
		/// Argument.
		/// </summary>
		private static Argument convertObjectToMGArgument(	object entity,
															EArgType argType)
		{
			Argument mgArg = new Argument();

			if ((entity != null) || argType == EArgType.tBLOB)
			{
				if (entity is System.String)
				{
					// A string is sent as Alpha only when tAlpha is requested. Its length is then
					// the character count.
					if (argType == EArgType.tAlpha)
					{
						mgArg.alphaValue = (string)entity;
						mgArg.valueType = EArgType.tAlpha;
						mgArg.nLength = mgArg.alphaValue.Length;
					}
					else
					{
						mgArg.unicodeValue = (string)entity;
						mgArg.valueType = EArgType.tUnicode;
                        // The length is in bytes: two per UTF-16 character plus two for a
                        // terminator. For example, "abc" gives 3 * 2 + 2 = 8.
                        mgArg.nLength = mgArg.unicodeValue.Length * 2 + 2;
					}
				}
				else if (entity is System.Int64)
				{
					mgArg.int64Value = (long)entity;
					mgArg.valueType = EArgType.tInt64;
					mgArg.nLength = 8;
				}
				else if (entity is System.Int32)
				{
					mgArg.int32Value = (int)entity;
					mgArg.valueType = EArgType.tInt32;
					mgArg.nLength = 4;
				}
				else if (entity is System.Double)
				{
					mgArg.doubleValue = (double)entity;
					mgArg.valueType = EArgType.tDouble;
					mgArg.nLength = 8;
				}
				else if (entity is System.Boolean)
				{
					// A bool is sent as one byte, 1 or 0.
					mgArg.booleanValue = ((bool)entity)? 1: 0;
					mgArg.valueType = EArgType.tBoolean;
					mgArg.nLength = 1;
				}
				else if (entity is System.DateTime)
				{
					DateTime dt = (DateTime)entity;

					// A DateTime is sent as an 8-byte date only for tDate. Any other argType,
					// tWhatever included, sends a 4-byte time.
					if (argType == EArgType.tDate)
					{
						mgArg.dateValue = DateTimeUtils.ToMagicDate(dt);
						mgArg.nLength = 8;
						mgArg.valueType = EArgType.tDate;
					}
					else
					{
						mgArg.timeValue = DateTimeUtils.ToMagicTime(dt);
						mgArg.nLength = 4;
						mgArg.valueType = EArgType.tTime;
					}
				}
				else if (entity is UnsafeByteArray)
				{
					UnsafeByteArray ubArr = (UnsafeByteArray)entity;
					// The Argument carries the pointer from GetIntPtrToArray, not a managed copy.
					// Its length comes from GetSize.
					mgArg.byteArrayPtr = ubArr.GetIntPtrToArray();
					mgArg.nLength      = ubArr.GetSize();
					mgArg.valueType    = EArgType.tBLOB;
				}
			}

			return mgArg;
		}

		/// <summary>
		/// Sets the ended flag before telling the native side to end the request on m_nReqHandle.
		/// </summary>
		private void endExecute()
		{
			m_bRequestExecEnded = true;
			dotNetExp_MGReqEndRequest(m_nReqHandle);
		}
		
		
		//
		// Execute a service request.
		// If unsuccessful, throws RequestException
		//
		public void Execute()
		{
			// A 50-byte unmanaged buffer receives the message ID and is freed on both the success
			// and the failure path.
			nint ipMsgID = Marshal.AllocCoTaskMem(50);

			uint   unResultsCnt;
			string sDbmsText;
			double ctxId;
			int    nSessionCnt;
			int    nRuntimeRetCode;
			int    nDbmsRetCode;
			int    nRC = 0;
			int    nReasonCode = 0;

			// The message server, the credentials and the alternate server and credentials are all
			// passed as null. The context ID, session count, result count and return codes are
			// received but not kept.
			dotNetExp_MGReqExecuteRequest(
				m_nReqHandle,
				null,
				null,
				null,
				null,
				null,
				null,
				ref nRC,
				ref nReasonCode,
				out ctxId,
				out nSessionCnt,
				ref ipMsgID,
				out unResultsCnt,
				out nRuntimeRetCode,
				out nDbmsRetCode,
				out sDbmsText);

			// On failure the buffer is freed first. The reason code is then turned into detailed
			// text for the exception, and m_bRequestExecuted stays false.
			if (nRC != 0 /* SUCCESS */)
			{
				string sErrorText;

				Marshal.FreeCoTaskMem(ipMsgID);

				getErrorText(nReasonCode, true, out sErrorText);

				throw new RequestException(nReasonCode, sErrorText);
			}
			else
			{
				// The message ID is read as ANSI text from the buffer before the buffer is freed.
				m_sMessageID = Marshal.PtrToStringAnsi(ipMsgID);
				Marshal.FreeCoTaskMem(ipMsgID);

				m_bRequestExecuted = true;
			}
		}
	}
}
