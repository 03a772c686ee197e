namespace ScriptInterface
{
    //Outcome of a script run: ErrorCode 0 is success
    public class ScriptResult
    {
        public int ErrorCode;
        public string ErrorMessage;
    }
}
