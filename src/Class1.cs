/*
 * Wraps the native GSM.dll modem library for .NET callers, converting between strings and the
 * fixed-size byte buffers that the native functions read and write. To send, an Encode_Msg is
 * encoded into the shared static sendMsg struct, which is then marshaled by value to the native
 * send function. To receive, the shared static recMsg struct is filled by the native call and
 * decoded back into an Encode_Msg. Each wrapper reallocates that struct's arrays before every
 * native call. The other wrappers either pass native results straight through or turn returned
 * bytes into strings.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace GSMNet
{
    //短信编码类
    public class Encode_Msg
    {
        public string phoneNumber;       //手机号码
        public string time;              //时间
        public string msg;               //短信内容
        /// <summary>
        /// Expected to hold GSM_7BIT or GSM_UCS2; any value other than GSM_UCS2 is sent as 7-bit.
        /// </summary>
        public int mode;                  //编码类型
    }


    public class GSM
    {
        //返回值含义
        public const int GM_NOERROR = 0;         //无错误
        /// <summary>
        /// Negative status codes come from the native functions; most wrappers pass them through
        /// unchanged, but GM_SMS_GetNewMsg turns them into 0.
        /// </summary>
        public const int GM_COMERROR = -1;          //串口错误
        public const int GM_TIMEOUT = -2;           //通话超时或等待短信接受超时
        public const int GM_ERROR = -3;            //GSM模块返回错误
        public const int GM_NOSMS = -4;		      //没有短信
        public const int GM_NOREG = -5;            //SIM卡没有注册	
        public const int GM_INITERROR = -6;	      //GSM模块初始化错误
        public const int GM_BUSY = -7;             //GSM模块忙,正在发送短信
        public const int GM_LINKERROR = -31;       //用户GPRS API没有连接上GPRS模块
        public const int GM_NETERROR = -32;        //发送GPRS数据失败，GSM模块通过GPRS发送数据失败

        //GM_PHONE_GetCurMode函数返回值
        public const int GSM_7BIT = 0;            //7-BIT
        public const int GSM_UCS2 = 8;            //UCS2

        //字符串长度
        private const int Phone_Len = 30;          //手机号长度
        /// <summary>
        /// 160 bytes of text plus one spare byte; the 7-bit receive path decodes only the first
        /// 160.
        /// </summary>
        private const int Msg_Len = 160 + 1;       //短信内容长度
        private const int Time_Len = 20;           //时间长度



        //GSM.DLL函数声明
        [DllImport("GSM.dll", EntryPoint = "GM_SYS_GetLibVersion")]
        private static extern int GM_SYS_GetLibVersion1();

        [DllImport("GSM.dll", EntryPoint = "GM_SYS_GetLibDate")]
        private static extern void GM_SYS_GetLibDate1(ref byte libDate);

        [DllImport("GSM.dll", EntryPoint = "GM_SYS_InitModem")]
        private static extern int GM_SYS_InitModem1(SYSProfile sysProfile);

        [DllImport("GSM.dll", EntryPoint = "GM_SYS_CloseModem")]
        private static extern int GM_SYS_CloseModem1(short mode);

        [DllImport("GSM.dll")]
        public static extern int GM_SYS_CheckModemStatus();

        [DllImport("GSM.dll")]
        public static extern int GM_SYS_CheckCmdStatus();

        [DllImport("GSM.dll")]
        public static extern int GM_SYS_CheckSignal();

        [DllImport("GSM.dll")]
        public static extern int GM_SYS_CheckReg();

        [DllImport("GSM.dll", EntryPoint = "GM_SYS_GetModuleName")]
        private static extern int GM_SYS_GetModuleName1(ref byte model);

        [DllImport("GSM.dll", EntryPoint = "GM_SMS_SendMsg")]
        private static extern int GM_SMS_SendMsg1(strEncode_Msg strMsg);

        [DllImport("GSM.dll", EntryPoint = "GM_SMS_GetNewMsg")]
        private static extern int GM_SMS_GetNewMsg1(ref strEncode_Msg strMsg);



        //GSM.DLL函数实现
        public static string GM_SYS_GetLibVersion()
        {
            int version = GM_SYS_GetLibVersion1();

            // The bits above the low byte give the major part in decimal and the low byte gives
            // two hex digits, so 0x0203 gives "2.03" and 0x010A gives "1.0A".
            return (version >> 8) + "." + (version & 0xff).ToString("X2");
        }


        //获取GSM动态库编译日期
        public static string GM_SYS_GetLibDate()
        {
            byte[] libDate = new byte[Time_Len];
            // Passing a ref to the first element hands the native code the address of the array,
            // so it writes straight into the 20-byte buffer; only the first 11 bytes are decoded.
            GM_SYS_GetLibDate1(ref libDate[0]);
            return System.Text.Encoding.Default.GetString(libDate,0,11);
        }

        //GM_SYS_InitModem函数
        public static int GM_SYS_InitModem(string PinNum, int modem)
        {
            SYSProfile sysProfile = new SYSProfile();
            
            // The array must be exactly 5 bytes to match SizeConst. A shorter PIN is zero-padded,
            // a PIN longer than 5 bytes makes Array.Copy throw, and hardware stays 0.
            sysProfile.PINCode = new byte[5];
            byte[] pinBuff = System.Text.Encoding.Default.GetBytes(PinNum);
            Array.Copy(pinBuff, 0, sysProfile.PINCode, 0, pinBuff.Length);
            sysProfile.modemPort = modem;

            return GM_SYS_InitModem1(sysProfile);
        }


        //GM_SYS_CloseModem函数 
        public static int GM_SYS_CloseModem(int mode)
        {
            // Narrowing to short wraps values outside the short range.
            return GM_SYS_CloseModem1((short)mode);
        }



        //GM_SYS_CheckModemStatus函数 见GSM.DLL实现

        //GM_SYS_CheckCmdStatus函数 见GSM.DLL实现

        //GM_SYS_CheckSignal函数 见GSM.DLL实现

        //GM_SYS_CheckReg函数 见GSM.DLL实现




        //GM_SYS_GetModuleName函数
        public static string GM_SYS_GetModuleName()
        {
            byte[] model = new byte[40];
            GM_SYS_GetModuleName1(ref model[0]);

            // The native name is read from a fixed 40-byte buffer, and the unused NUL padding is
            // trimmed off.
            return System.Text.Encoding.Default.GetString(model,0,40).Trim('\0');
        } 


        //GM_SMS_SendMsg
        public static int GM_SMS_SendMsg(Encode_Msg strMsg)
        {
            // New zero-filled arrays each time keep bytes from an earlier send out of this one;
            // their sizes must match the SizeConst values in strEncode_Msg.
            sendMsg.phoneNumber = new byte[Phone_Len];
            sendMsg.msg = new byte[Msg_Len];
            sendMsg.time = new byte[Time_Len];

            //phoneNumber
            byte[] phoneBuff = System.Text.Encoding.Default.GetBytes(strMsg.phoneNumber);
            // A number longer than 30 bytes makes Array.Copy throw.
            Array.Copy(phoneBuff, 0, sendMsg.phoneNumber, 0, phoneBuff.Length);

            //摘要： 
            //如果错误， 则返回错误码；
            //7Bit 不支持汉字和Unicode编码方式，
            //error return: GM_COMERROR, GM_TIMEOUT, GM_ERROR, GM_BUSY, 
            //0 OK
            //msg
            byte[] msgBuff;
            if (strMsg.mode == GSM_UCS2)
            {
                sendMsg.mode = GSM_UCS2;
                // 70 UTF-16 units take 140 bytes, which fits in the 161-byte buffer and in the
                // byte-sized dataLen.
                if (strMsg.msg.Length > 70)
                {
                    strMsg.msg = strMsg.msg.Substring(0, 70);
                }

                char[] charMsgBuff = strMsg.msg.ToCharArray();
 
                for (int i = 0; i < charMsgBuff.Length; i++)
                {
                    // Each char is stored big-endian, high byte first, so U+4E2D becomes 0x4E then
                    // 0x2D.
                    sendMsg.msg[2 * i] = (byte)((charMsgBuff[i] & 0xff00) >> 8);
                    sendMsg.msg[2 * i+1] = (byte)(charMsgBuff[i] & 0x00ff);
                }
 
 
                // dataLen counts bytes, for example 5 chars give 10.
                sendMsg.dataLen = (byte)(charMsgBuff.Length * 2);
            }
            else
            {
                sendMsg.mode = GSM_7BIT;
                if (strMsg.msg.Length > 160)
                {
                    strMsg.msg = strMsg.msg.Substring(0, 160);
                }

                msgBuff = Encoding.Default.GetBytes(strMsg.msg);

                Array.Copy(msgBuff, 0, sendMsg.msg, 0, strMsg.msg.Length);

                // Here dataLen is the character count after truncation, at most 160.
                sendMsg.dataLen = (byte)strMsg.msg.Length;
            }

            // The native result is returned unchanged, so 0 means success.
            return GM_SMS_SendMsg1(sendMsg);
        }


        /// <summary>
        /// Builds a temporary Encode_Msg and delegates to the main overload.
        /// </summary>
        public static int GM_SMS_SendMsg(string phoneNumber, string msg,int mode)
        {
            Encode_Msg sendMsgTemp = new Encode_Msg();
            sendMsgTemp.mode = mode;
            sendMsgTemp.phoneNumber = phoneNumber;
            sendMsgTemp.msg = msg;
            return GM_SMS_SendMsg(sendMsgTemp);
        }

        //GM_SMS_GetNewMsg
        public static int GM_SMS_GetNewMsg(ref Encode_Msg strMsg)
        {
            int retVal = 0;
            // Holds at most 80 decoded UCS2 chars; unused slots stay NUL and are trimmed later.
            char[] recMsgBuff = new char[80];

            recMsg.phoneNumber = new byte[Phone_Len];
            recMsg.msg = new byte[Msg_Len];
            recMsg.time = new byte[Time_Len];

            // The native function fills recMsg in place through the ref.
            retVal = GM_SMS_GetNewMsg1(ref recMsg);
            
            if (retVal == GM_NOERROR)
            {
                //recv successfully,get msg parameter
                //phoneNumber
                strMsg.phoneNumber = System.Text.Encoding.Default.GetString(recMsg.phoneNumber,0,Phone_Len).Trim('\0');

                //time
                strMsg.time = System.Text.Encoding.Default.GetString(recMsg.time,0,Time_Len).Trim('\0');

                //msg
                if (recMsg.mode == GSM_UCS2)
                {
                    strMsg.mode = GSM_UCS2;
                    // Limits the count to the reported length, the 80-char buffer and the 80 byte
                    // pairs in msg; for example dataLen 10 gives 5 chars.
                    int charCount = Math.Min(recMsg.dataLen / 2, Math.Min(recMsgBuff.Length, recMsg.msg.Length / 2));
                    for (int i = 0; i < charCount; i++)
                    {
                        // Rebuilds each char from a high byte followed by a low byte, the reverse
                        // of the send encoding.
                        recMsgBuff[i] = (char)(recMsg.msg[2 * i] << 8 | recMsg.msg[2 * i + 1]);
                    }
                    strMsg.msg = (new string(recMsgBuff)).Trim('\0');
                }
                else
                {
                    //7bit
                    strMsg.mode = GSM_7BIT;
                    // Any mode other than UCS2 is decoded as ASCII over the first 160 bytes.
                    strMsg.msg = System.Text.Encoding.ASCII.GetString(recMsg.msg,0,Msg_Len-1).Trim('\0');
                }

                // Returns 1 or 0 instead of the GM_ codes, so the native error code is dropped and
                // strMsg stays unchanged on failure.
                return 1;
            }
            return 0;
        }

        //  return code
        //  1 有新短信
        //  0 无新短信      
        public static int GM_SMS_GetNewMsg(ref string phoneNumber, ref string time, ref string msg, ref int mode)
        {
            Encode_Msg strMsg = new Encode_Msg();
            // The ref arguments are assigned only when a message arrived; otherwise they keep
            // their values.
            if (GM_SMS_GetNewMsg(ref strMsg) == 1)
            {
                phoneNumber = strMsg.phoneNumber;
                time = strMsg.time;
                msg = strMsg.msg;
                mode = strMsg.mode;

                return 1;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Both wrappers share these structs, reusing them across all send and receive calls.
        /// </summary>
        static strEncode_Msg sendMsg = new strEncode_Msg();
        static strEncode_Msg recMsg = new strEncode_Msg();
    }

    //内部结构 系统初始化结构
    struct SYSProfile
    {
        /// <summary>
        /// Marshaled inline as exactly 5 bytes, ahead of the two ints.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] PINCode;
        public int modemPort;
        public int hardware;
    }


    //内部消息编码类
    struct strEncode_Msg
    {
        /// <summary>
        /// Field order and sizes set the native layout: 30, 20 and 161 bytes, then dataLen and mode
        /// as single bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] phoneNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] time;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 160 + 1)]
        public byte[] msg;
        public byte dataLen;
        public byte mode;
    }
}
