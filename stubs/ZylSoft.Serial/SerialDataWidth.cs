// Stand-in for ZylSoft.Serial, a serial port component: the number of data bits in a character.
namespace ZylSoft.Serial
{
    public enum SerialDataWidth
    {
        dw5 = 5,
        dw6 = 6,
        dw7 = 7,
        dw8 = 8,
    }
}
