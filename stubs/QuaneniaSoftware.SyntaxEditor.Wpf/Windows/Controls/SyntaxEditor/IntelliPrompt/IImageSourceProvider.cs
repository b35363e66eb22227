// Stand-in for the QuaneniaSoftware SyntaxEditor's IImageSourceProvider: gives an image for a list item.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public interface IImageSourceProvider
    {
        System.Windows.Media.ImageSource GetImageSource();
    }
}
