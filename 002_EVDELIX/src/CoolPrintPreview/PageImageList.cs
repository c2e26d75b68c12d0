/*
 * Holds a list of page images; it adds no members of its own.
 */
using System.Collections.Generic;
using System.Drawing;

namespace CoolPrintPreview
{
    internal class PageImageList : List<Image>
    {
        public PageImageList()
        {
        }
    }
}
