/*
 * Command-line demo that opens the modem and prints library and status information. It then sends
 * each argument after the mode as its own SMS to the given phone, prints every unread incoming
 * message, and closes the modem. Results are printed rather than checked, so the later calls still
 * run after a failed InitModem.
 */
using System;
using GSMNet;

namespace Example
{
    class Program
    {
        //SIM卡PIN码和串口号
        const string PinNum = "1234";
        const int ModemPort = 1;

        //用法: dotnet run --project example -- PHONE MODE TEXT...
        static int Main(string[] args)
        {
            // Only phone and mode are required; with exactly two arguments nothing is sent, but
            // the inbox is still read.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- PHONE MODE(0 = 7-bit, 8 = UCS2) TEXT...");
                return 1;
            }
            string phone = args[0];
            // int.Parse throws on a non-numeric mode before the modem is opened.
            int mode = int.Parse(args[1]);

            Console.WriteLine("InitModem: " + GSM.GM_SYS_InitModem(PinNum, ModemPort));
            Console.WriteLine("LibVersion: " + GSM.GM_SYS_GetLibVersion() + ", LibDate: " + GSM.GM_SYS_GetLibDate());
            Console.WriteLine("ModuleName: " + GSM.GM_SYS_GetModuleName());
            Console.WriteLine("CheckModemStatus: " + GSM.GM_SYS_CheckModemStatus());
            Console.WriteLine("CheckCmdStatus: " + GSM.GM_SYS_CheckCmdStatus());
            Console.WriteLine("CheckSignal: " + GSM.GM_SYS_CheckSignal());
            Console.WriteLine("CheckReg: " + GSM.GM_SYS_CheckReg());

            //发送短信
            for (int i = 2; i < args.Length; i++)
            {
                Console.WriteLine("SendMsg \"" + args[i] + "\": " + GSM.GM_SMS_SendMsg(phone, args[i], mode));
            }

            //读取新短信, 直到没有
            string phoneNumber = "", time = "", msg = "";
            int msgMode = 0;
            // Loops while GetNewMsg returns 1, overwriting the same four variables with each
            // message in turn.
            while (GSM.GM_SMS_GetNewMsg(ref phoneNumber, ref time, ref msg, ref msgMode) == 1)
            {
                Console.WriteLine("NewMsg from " + phoneNumber + " at " + time + ", mode " + msgMode + ": " + msg);
            }

            Console.WriteLine("CloseModem: " + GSM.GM_SYS_CloseModem(0));
            return 0;
        }
    }
}
