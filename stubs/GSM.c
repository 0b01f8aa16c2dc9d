/*
 * GSM.dll 的替身 (stand-in): not the modem's driver, but a plain stand-in for it, written from the
 * DllImport declarations in src/Class1.cs and their callers, so that GSMNet runs on a machine with
 * no GSM modem. It simulates one modem in memory: SendMsg is a loopback that files each message in
 * a small inbox of its own, as if that number had sent it back, and GetNewMsg reads it from there.
 * stubs/GSM.targets builds it with gcc into GSM.dll.so beside each program that loads it.
 */
#include <string.h>
#include <time.h>

//返回值含义, as in class GSM
#define GM_NOERROR 0           //无错误
#define GM_COMERROR -1         //串口错误
#define GM_ERROR -3            //GSM模块返回错误
#define GM_NOSMS -4            //没有短信

#define GM_LIB_VERSION 0x0110  //主版本号在高字节, 次版本号在低字节: "1.10"
#define GM_SIGNAL 25           //模拟的信号强度
#define GM_INBOX_LEN 10        //收件箱能存的短信条数

//系统初始化结构, as SYSProfile
typedef struct
{
    unsigned char PINCode[5];
    int modemPort;
    int hardware;
} SYSProfile;

//消息编码结构, as strEncode_Msg
typedef struct
{
    unsigned char phoneNumber[30];
    unsigned char time[20];
    unsigned char msg[160 + 1];
    unsigned char dataLen;
    unsigned char mode;
} strEncode_Msg;

static int modemOpen = 0;                     //模块是否已打开
static strEncode_Msg inbox[GM_INBOX_LEN];     //收件箱, 按到达顺序
static int inboxFirst = 0;                    //最早一条短信的位置
static int inboxCount = 0;                    //等待读取的短信条数

int GM_SYS_GetLibVersion(void)
{
    return GM_LIB_VERSION;
}

//编译日期, "Mmm dd yyyy" 共11个字符
void GM_SYS_GetLibDate(char *libDate)
{
    memcpy(libDate, __DATE__, sizeof(__DATE__));
}

int GM_SYS_InitModem(SYSProfile sysProfile)
{
    modemOpen = 1;
    return GM_NOERROR;
}

int GM_SYS_CloseModem(short mode)
{
    modemOpen = 0;
    return GM_NOERROR;
}

int GM_SYS_CheckModemStatus(void)
{
    return modemOpen ? GM_NOERROR : GM_COMERROR;
}

int GM_SYS_CheckCmdStatus(void)
{
    return modemOpen ? GM_NOERROR : GM_COMERROR;
}

int GM_SYS_CheckSignal(void)
{
    return modemOpen ? GM_SIGNAL : GM_COMERROR;
}

int GM_SYS_CheckReg(void)
{
    return modemOpen ? GM_NOERROR : GM_COMERROR;
}

//模块名写入调用者的40字节缓冲区
int GM_SYS_GetModuleName(char *model)
{
    if (!modemOpen)
        return GM_COMERROR;
    strcpy(model, "GSM.dll stand-in modem");
    return GM_NOERROR;
}

//回环: 短信存入收件箱, 时间为当前本地时间 "yy/MM/dd,HH:mm:ss"
int GM_SMS_SendMsg(strEncode_Msg strMsg)
{
    if (!modemOpen)
        return GM_COMERROR;
    if (inboxCount == GM_INBOX_LEN)
        return GM_ERROR;

    time_t now = time(NULL);
    memset(strMsg.time, 0, sizeof(strMsg.time));
    strftime((char *)strMsg.time, sizeof(strMsg.time), "%y/%m/%d,%H:%M:%S", localtime(&now));
    inbox[(inboxFirst + inboxCount) % GM_INBOX_LEN] = strMsg;
    inboxCount++;
    return GM_NOERROR;
}

//取出最早的一条短信
int GM_SMS_GetNewMsg(strEncode_Msg *strMsg)
{
    if (!modemOpen)
        return GM_COMERROR;
    if (inboxCount == 0)
        return GM_NOSMS;

    *strMsg = inbox[inboxFirst];
    inboxFirst = (inboxFirst + 1) % GM_INBOX_LEN;
    inboxCount--;
    return GM_NOERROR;
}
