// Stand-in for the CAD host's DXF converter. The host is not rebuilt: the "model" written is the
// content of the DXF file as read, so the result depends on the input.
using System.IO;

namespace Progman
{
    public class DxfConverter
    {
        private readonly string dxfPath;

        public DxfConverter(string dxfPath)
        {
            this.dxfPath = dxfPath;
        }

        public void ConvertToGmModel(Stream model)
        {
            using (var dxf = File.OpenRead(dxfPath))
            {
                dxf.CopyTo(model);
            }
        }
    }
}
