namespace TS.Foundation.Data.CalendarData
{
}
