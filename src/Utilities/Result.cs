namespace Utilities
{
    // Outcome of a call into a layer: errorCode 0 is success and value holds the answer,
    // otherwise errorMessage names what is at fault
    public class Result<T>
    {
        public int errorCode;
        public string errorMessage;
        public T value;
    }
}
