/*
 * Converts a DXF file into a GM model with the library's DxfConverter, returning either a memory
 * stream rewound to its start or a Base64 string of the same bytes. A missing file gives null.
 */
using System;
using System.IO;
using System.Linq;
using Progman;

namespace BelviLix.Plugins
{
    public static class ModelHelper
    {
        public static MemoryStream ToGmModel(string dxf)
        {
            if (!File.Exists(dxf) )
            {
                return null;
            }

            var model = new MemoryStream();
            var dc = new DxfConverter(dxf);
            dc.ConvertToGmModel(model);
            model.Position = 0;
            return model;
        }

        public static string ToGmModelString(string dxf)
        {
            if (!File.Exists(dxf))
            {
                return null;
            }
            var resultGmModel = ToGmModel(dxf);
            return Convert.ToBase64String(resultGmModel.ToArray());
        }

    }
}
