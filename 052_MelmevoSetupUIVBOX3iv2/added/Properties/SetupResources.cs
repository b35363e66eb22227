namespace Melmevo.VBox.Setup.Properties
{
    // The later set-up layer's string classes the UI's files name by alias (GeneralPage, GeneralControl,
    // Vbox3iStreamingPro); no string of them is read.
    internal static class GeneralPage
    {
    }

    internal static class GeneralControl
    {
    }

    internal static class Vbox3iStreamingPro
    {
    }
}
