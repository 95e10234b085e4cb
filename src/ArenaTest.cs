/*
 * SharpUnit test case whose setup, teardown and single test all do nothing.
 */
using SharpUnit;

public class ArenaTest : TestCase {
    public override void SetUp() {
    }
    
    public override void TearDown() {
    }

    [UnitTest]
    public void Test() {
    }
}
