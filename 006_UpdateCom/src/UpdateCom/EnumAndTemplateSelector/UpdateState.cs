/*
 * The steps of one update run, from checking to the download's outcome.
 */
namespace UpdateCom.EnumAndTemplateSelector
{
    // 更新流程中的状态
    public enum UpdateState
    {
        Unkown,
        Checking,
        CheckDone_HasNew,
        CheckDone_Latest,
        CheckDone_Fail,
        Downloading,
        DownloadDone_Fail,
        DownloadDone_Success,
    }
}
