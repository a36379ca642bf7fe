/// <summary>
/// Upload outcome: Code 0 on success, otherwise a failure code; Message explains it.
/// </summary>
public struct ScanResult {
    public int Code;
    public string Message;
}
