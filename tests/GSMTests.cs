/*
 * xUnit tests for the static GSM API against one shared modem, so each test opens the modem itself
 * rather than relying on another test's state. Messages sent through the modem come back as new
 * incoming messages, and the helpers rely on this. One helper drains leftovers first so that reads
 * see only what the current test sent. The tests cover version strings, status checks, behaviour
 * after closing, the order of received messages, and truncation by encoding.
 */
using GSMNet;
using Xunit;

//所有测试共用一个模块, 不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GSMNet.Tests
{
    public class GSMTests
    {
        const string Phone = "13800138000";
        const string TimeStamp = @"^\d\d/\d\d/\d\d,\d\d:\d\d:\d\d$";   //"yy/MM/dd,HH:mm:ss"

        //打开模块, 并读掉之前的测试留下的短信
        static void OpenModemWithEmptyInbox()
        {
            Assert.Equal(GSM.GM_NOERROR, GSM.GM_SYS_InitModem("1234", 1));
            Encode_Msg msg = new Encode_Msg();
            // The 20-read cap stops the drain from looping forever if the modem keeps reporting
            // messages.
            for (int i = 0; i < 20 && GSM.GM_SMS_GetNewMsg(ref msg) == 1; i++) { }
        }

        //发送一条短信, 再读回来
        static Encode_Msg SendAndReadBack(string text, int mode)
        {
            Assert.Equal(GSM.GM_NOERROR, GSM.GM_SMS_SendMsg(Phone, text, mode));
            Encode_Msg msg = new Encode_Msg();
            // Assumes the message just sent is the next new one, so the inbox must already be
            // empty.
            Assert.Equal(1, GSM.GM_SMS_GetNewMsg(ref msg));
            return msg;
        }

        [Fact]
        public void LibVersionAndDate()
        {
            Assert.Equal("1.10", GSM.GM_SYS_GetLibVersion());
            // Requires a three-letter capitalised month, a two-character day whose first character
            // may be a space, and a four-digit year.
            Assert.Matches(@"^[A-Z][a-z]{2} [ \d]\d \d{4}$", GSM.GM_SYS_GetLibDate());
        }

        [Fact]
        public void OpenCheckAndClose()
        {
            Assert.Equal(GSM.GM_NOERROR, GSM.GM_SYS_InitModem("1234", 1));
            Assert.Equal(GSM.GM_NOERROR, GSM.GM_SYS_CheckModemStatus());
            Assert.Equal(GSM.GM_NOERROR, GSM.GM_SYS_CheckCmdStatus());
            Assert.InRange(GSM.GM_SYS_CheckSignal(), 1, 31);
            Assert.Equal(GSM.GM_NOERROR, GSM.GM_SYS_CheckReg());
            Assert.Contains("stand-in", GSM.GM_SYS_GetModuleName());

            Assert.Equal(GSM.GM_NOERROR, GSM.GM_SYS_CloseModem(0));
            // Once closed, calls report GM_COMERROR, and sending is checked the same way in the
            // next test.
            Assert.Equal(GSM.GM_COMERROR, GSM.GM_SYS_CheckModemStatus());
        }

        [Fact]
        public void SendAnswersOnlyWhileOpen()
        {
            OpenModemWithEmptyInbox();
            Encode_Msg msg = new Encode_Msg { phoneNumber = Phone, msg = "hello", mode = GSM.GSM_7BIT };
            Assert.Equal(GSM.GM_NOERROR, GSM.GM_SMS_SendMsg(msg));

            GSM.GM_SYS_CloseModem(0);
            Assert.Equal(GSM.GM_COMERROR, GSM.GM_SMS_SendMsg(msg));
        }

        [Fact]
        public void NewMessagesComeBackOldestFirst()
        {
            OpenModemWithEmptyInbox();
            string longText = new string('x', 100);
            // The two messages differ in sender, encoding and length, so order and per-message
            // fields can be told apart. Each overload of GetNewMsg is used once.
            Assert.Equal(GSM.GM_NOERROR, GSM.GM_SMS_SendMsg(new Encode_Msg { phoneNumber = Phone, msg = "你好 hello", mode = GSM.GSM_UCS2 }));
            Assert.Equal(GSM.GM_NOERROR, GSM.GM_SMS_SendMsg("10086", longText, GSM.GSM_7BIT));

            Encode_Msg first = new Encode_Msg();
            Assert.Equal(1, GSM.GM_SMS_GetNewMsg(ref first));
            Assert.Equal(Phone, first.phoneNumber);
            Assert.Matches(TimeStamp, first.time);
            Assert.Equal("你好 hello", first.msg);
            Assert.Equal(GSM.GSM_UCS2, first.mode);

            string phone = "", time = "", text = "";
            int mode = -1;
            Assert.Equal(1, GSM.GM_SMS_GetNewMsg(ref phone, ref time, ref text, ref mode));
            Assert.Equal(("10086", longText, GSM.GSM_7BIT), (phone, text, mode));
            Assert.Matches(TimeStamp, time);

            //没有新短信: 返回0, 参数不变
            Assert.Equal(0, GSM.GM_SMS_GetNewMsg(ref phone, ref time, ref text, ref mode));
            Assert.Equal(("10086", longText, GSM.GSM_7BIT), (phone, text, mode));
        }

        [Fact]
        public void LongTextIsCutToWhatItsModeHolds()
        {
            OpenModemWithEmptyInbox();
            string chinese = new string('中', 50) + new string('文', 30);
            // UCS2 keeps 70 characters, so of the 80 sent, the 50 '中' and the first 20 '文' come
            // back.
            Assert.Equal(chinese.Substring(0, 70), SendAndReadBack(chinese, GSM.GSM_UCS2).msg);

            string latin = new string('a', 150) + new string('b', 20);
            // 7-bit keeps 160 characters: all 150 'a' and the first 10 'b'.
            Assert.Equal(latin.Substring(0, 160), SendAndReadBack(latin, GSM.GSM_7BIT).msg);
        }
    }
}
