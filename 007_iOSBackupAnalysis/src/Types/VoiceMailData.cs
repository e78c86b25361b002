namespace TS.Foundation.Data.VoiceMail
{
}
