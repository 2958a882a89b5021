/*
 * Runs the built-in processing checks of OBTEDORProcessing under Console capture. The log must
 * contain "QZX: PASS" and must not contain "QZX: FAIL".
 */
using Xunit;

public class ProcessingTests : Scene
{
    /// <summary>The authors' own checks log "QZX: FAIL" for a wrong tile.</summary>
    [Fact]
    public void AuthorsSelfTestsLogNoFailure()
    {
        string log = Console(() =>
        {
            OBTEDORProcessing.TEST();
            OBTEDORProcessing.TEST1(); OBTEDORProcessing.TEST2(); OBTEDORProcessing.TEST3(); OBTEDORProcessing.TEST5();
            OBTEDORProcessing.TEST6(); OBTEDORProcessing.TEST7(); OBTEDORProcessing.TEST8();
            OBTEDORProcessing.TEST_PLATFORM_SPIKE_733(); OBTEDORProcessing.TEST_PLATFORM_BOTTOM_ROW_840();
        });
        Assert.Contains("QZX: PASS", log);
        Assert.DoesNotContain("QZX: FAIL", log);
    }
}
