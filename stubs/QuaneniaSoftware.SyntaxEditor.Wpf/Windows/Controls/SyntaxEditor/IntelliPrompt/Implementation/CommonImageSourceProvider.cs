// Stand-in for the QuaneniaSoftware SyntaxEditor's CommonImageSourceProvider: a stock image of a kind (the images themselves are the editor's: none here).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class CommonImageSourceProvider : IImageSourceProvider
    {
        public CommonImageSourceProvider(CommonImageKind imageKind)
        {
            this.ImageKind = imageKind;
        }

        public CommonImageKind ImageKind { get; private set; }

        public System.Windows.Media.ImageSource GetImageSource() { return null; }
    }
}
