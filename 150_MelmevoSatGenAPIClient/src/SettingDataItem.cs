/*
 * Carries two typed values as one payload, such as a constellation index and almanac date.
 */
namespace Melmevo.SatGen.APIClient
{
    public class SettingDataItem<T, U>
    {
        public SettingDataItem(T value, U value2)
        {
            this.value = value;
            this.value2 = value2;
        }

        public T value;
        public U value2;
    }
}
