namespace Melmevo.VBOXTestSuite.R79Test
{
}
