/*
 * Lists the COM-port speeds offered for the connection; each member's numeric value is the rate
 * itself, so CBR9600 casts to 9600.
 */
namespace Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters
{
    internal sealed partial class DatecsCashRegister
    {
        /// <summary>
        /// Скорости COM-порта; метка значения - имя без префикса.
        /// </summary>
        internal enum BaudRate
        {
            CBR1200 = 1200,
            CBR2400 = 2400,
            CBR4800 = 4800,
            CBR9600 = 9600,
            CBR19200 = 19200,
            CBR38400 = 38400,
            CBR57600 = 57600,
            CBR115200 = 115200
        }
    }
}
