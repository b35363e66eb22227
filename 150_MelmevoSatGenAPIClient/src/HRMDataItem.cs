/*
 * Wraps one value in a public field carried as a JSON request payload.
 */
namespace Melmevo.SatGen.APIClient
{
    public class HRMDataItem<T>
    {
        public HRMDataItem(T value)
        {
            this.value = value;
        }

        public T value;
    }
}
