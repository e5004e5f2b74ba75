/*
 * The program's name as the folders and files under the documents and local app data folders use
 * it.
 */
namespace Setup
{
    public static class LabelSetup
    {
        public const string LabelNameNoSpace = "Alvolia";
    }
}
