namespace TS.Foundation.Data.Note
{
}
