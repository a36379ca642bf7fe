/// <summary>
/// DoAuth gives 0 for a non-empty login name and 1 for an empty one.
/// </summary>
public class AuthTests {
    [Xunit.Fact]
    public void TheAuthLibraryAcceptsALoginNameAndRefusesAnEmptyOne() {
        Xunit.Assert.Equal(0, FingerUploader.DoAuth(1, "bold"));
        Xunit.Assert.Equal(1, FingerUploader.DoAuth(1, ""));
    }
}
