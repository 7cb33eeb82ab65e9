using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Reflection;
using LoadRunner;

namespace LoadRunner.DotNet
{
	public class Utils
    {
        private static string GetLoadRunnerVusrFolder()
        {
            string strFolder = Directory.GetCurrentDirectory();
            // Assumption is that environment is set up as follows: 'c:\\loadrunner_vusr_folder'
            int nIndex = strFolder.LastIndexOf("\\solution");
            if (nIndex != -1)
            {
                strFolder= new string(strFolder.ToCharArray(),0,nIndex);
            }
       
            return strFolder;
        }

        public static object GetSerializedObject(string strFilename)
        {
            object objToReturn = null;
            //if filename ends with "bin", then use a binary formatter, otherwise, use a soap formatter to get the serialized data
            try
            {
                //First, we need to configure the path to the loadrunner folder (steps folder).
                string strVuserFolder = GetLoadRunnerVusrFolder();
                string strCompleteFilename = (strVuserFolder + "\\Data\\SerializedObjects\\" + strFilename);
                Stream stream = null;
                IFormatter formatter = null;
                if (strFilename.EndsWith(".bin")) //if the name ends with ".bin"
                {
                    formatter = new BinaryFormatter();
                    stream = new FileStream(strCompleteFilename, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    formatter = new SoapFormatter();
                    StreamReader sr = new StreamReader(strCompleteFilename);
                    string strFile = sr.ReadToEnd();
                    sr.Close();

                    LrApi lrapi = new LrApiClass();
                    string strPatchedFile = lrapi.eval_string(strFile);

                    stream = new MemoryStream();
                    StreamWriter sw = new StreamWriter(stream);
                    sw.Write(strPatchedFile);
                    sw.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                }

                formatter.Binder = new TypeFinderDeserializationBinder(strVuserFolder);

                // open the file and deserialize the data
                
                try
                {
                    objToReturn = formatter.Deserialize(stream);
                }
                finally
                {
                    stream.Close();
                }
                return objToReturn;
            }
            catch (Exception ex)
            {
                LrApi lrapi = new LrApiClass();
                lrapi.error_message("Exception thrown while trying to deserialize from file " + strFilename + ". Error message: " + ex);
                return null;
            }
        }

	}
}

// Since we don't control the deserializing assembly, we need to provide a Binder so as to look for the declaring assembly.
sealed class TypeFinderDeserializationBinder : SerializationBinder
{
    private string VuserFolder;

    public TypeFinderDeserializationBinder(string vuserFolder)
    {
        VuserFolder = vuserFolder;
    }

    public override System.Type BindToType(string assemblyName, string typeName)
    {
        //btw: assemblyName contains Name,Version=0.0.0.0,Culture=neutral,PublicKeyToken=null.
        //truncate version, etc.
        Assembly myAssembly;
        int nIndex = assemblyName.IndexOf(',');
        string strName = "";
        if (nIndex > 0)
        {
            strName = VuserFolder + @"\solution\" + assemblyName.Substring(0, nIndex) + ".dll";
        }
        if (strName != "" && File.Exists(strName))
        {
            myAssembly = Assembly.LoadFrom(strName);
        }
        else
        {
            myAssembly = Assembly.Load(assemblyName);
        }
        return myAssembly.GetType(typeName);
    }
}
