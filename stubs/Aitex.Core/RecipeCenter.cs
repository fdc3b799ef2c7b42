// Stand-in for the runtime framework's recipe center (Aitex.Core.RT.RecipeCenter): recipes are the
// files of the Recipes folder beside the application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aitex.Core.Util;

namespace Aitex.Core.RT.RecipeCenter
{
    public class RecipeFileManager
    {
        public static RecipeFileManager Instance
        {
            get { return Singleton<RecipeFileManager>.Instance; }
        }

        public List<string> GetSequenceNameList()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Recipes");
            if (!Directory.Exists(folder))
                return new List<string>();
            return Directory.GetFiles(folder).Select(Path.GetFileNameWithoutExtension).ToList();
        }
    }
}
