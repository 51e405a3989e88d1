/*
 * Read is 1 and Write is 2, so Both equals their bitwise OR, 3.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public enum ReadOrWrite
    {
        Neither = 0,
        Read = 1,
        Write = 2,
        Both = 3
    }
}
