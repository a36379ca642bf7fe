/// <summary>
/// Test helper: listens at the tests' configured BaseUrl, records each request's path, query and
/// body, and answers with the status and body that the test sets.
/// </summary>
public class RecordingService : System.IDisposable {
    /// <summary>
    /// The prefix comes from the BaseUrl app setting, which must be where the uploader posts, since
    /// UploadTests read its requests here.
    /// </summary>
    private readonly System.Net.HttpListener listener = new System.Net.HttpListener();
    /// <summary>
    /// Urls and Bodies are parallel lists: the same index is the same request, and both are
    /// appended under one lock.
    /// </summary>
    public readonly System.Collections.Generic.List<string> Urls = new System.Collections.Generic.List<string>();
    public readonly System.Collections.Generic.List<string> Bodies = new System.Collections.Generic.List<string>();
    public int Status = 200;
    /// <summary>
    /// The uploader turns this default "null" reply into code 110.
    /// </summary>
    public string Reply = "null";

    public RecordingService() {
        listener.Prefixes.Add(System.Configuration.ConfigurationManager.AppSettings["BaseUrl"]);
        listener.Start();
        // Only one accept is pending at a time, and Answer re-arms it when it finishes, so
        // requests are handled one after another.
        listener.BeginGetContext(Answer, null);
    }

    private void Answer(System.IAsyncResult pending) {
        System.Net.HttpListenerContext context;
        try {
            context = listener.EndGetContext(pending);
        } catch (System.Exception) {
            return;
        }
        // ISO-8859-1 maps each byte to one character, so a multipart body that holds binary file
        // bytes still reads back as searchable text.
        using (System.IO.StreamReader reader = new System.IO.StreamReader(context.Request.InputStream, System.Text.Encoding.GetEncoding("iso-8859-1"))) {
            lock (Urls) {
                Urls.Add(context.Request.Url.PathAndQuery);
                Bodies.Add(reader.ReadToEnd());
            }
        }
        // Reply and Status are read when a request arrives, so a test can change them between
        // calls.
        byte[] reply = System.Text.Encoding.UTF8.GetBytes(Reply);
        context.Response.StatusCode = Status;
        context.Response.OutputStream.Write(reply, 0, reply.Length);
        context.Response.Close();
        listener.BeginGetContext(Answer, null);
    }

    public void Dispose() {
        listener.Close();
    }
}
