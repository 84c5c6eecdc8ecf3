using System.Linq;
using System.IO;
using System.Diagnostics;

namespace SybeNix
{
    public class UDCHyperLink
    {

        public string HyperLinkColumnName;
        public string NaviagteURL;
        public string[] QueryStringText;
        public string[] QueryStringDataColumn;
        public string Target;
        public UDCHyperLink()
        {
        }
        public UDCHyperLink(string HyperLinkColumnName_,
                            string NaviagteURL_,
                            string[] QueryStringText_,
                            string[] QueryStringDataColumn_,
                            string Target_)
        {
            HyperLinkColumnName = HyperLinkColumnName_;
            NaviagteURL = NaviagteURL_;
            QueryStringDataColumn = QueryStringDataColumn_;
            QueryStringText = QueryStringText_;
            Target = Target_;
        }

    }// end of UDCHyerpLInk

    public class UDCToolTip
    {

        public string ToolTipTargetColumn;
        public string ToolTipSourceColumn;
        public bool UseControlToolTip = false;

        public UDCToolTip()
        {
        }

        public UDCToolTip(string ToolTipTargetColumn_,
                           string ToolTipSourceColumn_,
                           bool UseControlToolTip_)
        {
            ToolTipTargetColumn = ToolTipTargetColumn_;
            ToolTipSourceColumn = ToolTipSourceColumn_;
            UseControlToolTip = UseControlToolTip_;
        }
    }//end of UDCToolTip class

    // Mail class
    public class JOTMailSettings
    {
        public Microsoft.Office.Interop.Outlook.Application CreateOrAttachToOutlookApplication()
        {
            Microsoft.Office.Interop.Outlook.Application res = null;
            if (System.Diagnostics.Process.GetProcessesByName("OUTLOOK").Count() > 0)
                res = System.Runtime.InteropServices.Marshal.GetActiveObject("Outlook.Application") as Microsoft.Office.Interop.Outlook.Application;
            if (res == null)
                res = (Microsoft.Office.Interop.Outlook.Application)System.Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new System.Guid("0006F03A-0000-0000-C000-000000000046")));
            return res;
        }
    }
    public class SynchronizerZip
    {
        public static void Zip(string path, string filename)
        {
            string[] s = filename.Split('.');
            string path1 = path + "\\" + filename + ".bat";
            try
            {
                System.IO.TextWriter writer = new StreamWriter(path1);
                // Create Bat File
                writer.WriteLine("c:");
                writer.WriteLine("cd\\");
                writer.WriteLine("cd /d " + path);
                writer.WriteLine("C:\\WINDOWS\\RAR.EXE a " + s[0] + ".RAR " + filename + ".txt");
                writer.Close();
                Process p1 = new System.Diagnostics.Process();
                p1.EnableRaisingEvents = true;
                p1.StartInfo.FileName = path1;
                p1.StartInfo.CreateNoWindow = true;
                p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p1.Start();
                p1.WaitForExit();
                p1.Close();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (File.Exists(path1))
                    File.Delete(path1);
                if (File.Exists(path + "\\" + filename + ".txt"))
                    File.Delete(path + "\\" + filename + ".txt");


            }
        }
        public static void AddToZip(string path, string Src, string filename)
        {

            string path1 = path + "\\" + Src + "z.bat";
            try
            {
                System.IO.TextWriter writer = new StreamWriter(path1);
                // Create Bat File
                writer.WriteLine("c:");
                writer.WriteLine("cd\\");
                writer.WriteLine("cd /d " + path);

                writer.WriteLine("rar a -ep " + Src + ".rar   \"" + filename + "\"");
                writer.Close();

                Process p1 = new System.Diagnostics.Process();
                p1.EnableRaisingEvents = true;
                p1.StartInfo.FileName = path1;
                p1.StartInfo.CreateNoWindow = true;
                p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p1.Start();
                p1.WaitForExit();
                p1.Close();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (File.Exists(path1))
                    File.Delete(path1);
                if (File.Exists(path + "\\" + filename + ".txt"))
                    File.Delete(path + "\\" + filename + ".txt");

            }
        }
        public static void AddToZip(string path, string Src, string filename, bool value)
        {

            string path1 = path + "\\z.bat";
            try
            {
                System.IO.TextWriter writer = new StreamWriter(path1);
                // Create Bat File
                writer.WriteLine("c:");
                writer.WriteLine("cd\\");
                writer.WriteLine("cd /d " + path);

                writer.WriteLine("rar a -ep \"" + Src + ".rar\"  \"" + filename + "\"");
                writer.Close();

                Process p1 = new System.Diagnostics.Process();
                p1.EnableRaisingEvents = true;
                p1.StartInfo.FileName = path1;
                p1.StartInfo.CreateNoWindow = true;
                p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p1.Start();
                p1.WaitForExit();
                p1.Close();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (File.Exists(path1))
                    File.Delete(path1);
                if (File.Exists(path + "\\" + filename + ".txt"))
                    File.Delete(path + "\\" + filename + ".txt");

            }
        }

        // For UnZip files
        public static void UnZip(string path, string filename)
        {
            string[] s = filename.Split('.');
            string path1 = path + "\\" + filename + ".bat";
            try
            {
                string curDrive = System.Environment.CurrentDirectory;
                string[] Drive1 = curDrive.Split(':');
                System.IO.TextWriter writer = new StreamWriter(path1);
                // Create Bat File
                writer.WriteLine(Drive1[0].ToString() + ":");
                writer.WriteLine("cd\\");
                writer.WriteLine("cd /d " + path);
                writer.WriteLine("rar e -y -PYOUR_ARCHIVE_PASSWORD \"" + filename + "\"");
                writer.Close();
                Process p1 = new System.Diagnostics.Process();
                p1.EnableRaisingEvents = false;
                p1.StartInfo.FileName = path1;
                p1.StartInfo.CreateNoWindow = true;
                p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p1.Start();
                p1.WaitForExit();
                p1.Close();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (File.Exists(path1))
                    File.Delete(path1);

            }
        }

        // For UnZip files
        public static void UnZip_NoPassword(string path, string filename)
        {
            string[] s = filename.Split('.');
            string path1 = path + "\\" + filename + ".bat";
            try
            {
                string curDrive = System.Environment.CurrentDirectory;
                string[] Drive1 = curDrive.Split(':');
                System.IO.TextWriter writer = new StreamWriter(path1);
                // Create Bat File
                writer.WriteLine(Drive1[0].ToString() + ":");
                writer.WriteLine("cd\\");
                writer.WriteLine("cd /d " + path);
                writer.WriteLine("rar e -y  \"" + filename + "\"");
                writer.Close();
                Process p1 = new System.Diagnostics.Process();
                p1.EnableRaisingEvents = false;
                p1.StartInfo.FileName = path1;
                p1.StartInfo.CreateNoWindow = true;
                p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p1.Start();
                p1.WaitForExit();
                p1.Close();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (File.Exists(path1))
                    File.Delete(path1);

            }
        }

        public static void Extract_Winmail_DatFile(string path, string filename)
        {

            string[] s = filename.Split('.');
            string path1 = path + s[0] + ".bat";
            try
            {
                System.IO.TextWriter writer = new StreamWriter(path1);
                // Create Bat File
                writer.WriteLine("c:");
                writer.WriteLine("cd\\");
                writer.WriteLine("cd /d " + path);
                writer.WriteLine("\"C:\\Program Files\\Winmail Opener\\wmopener.exe\" \"" + path + filename + "\"  \"" + path.TrimEnd('\\') + "\"");
                writer.Close();
                System.Diagnostics.Process p1 = new System.Diagnostics.Process();
                p1.EnableRaisingEvents = true;
                p1.StartInfo.FileName = path1;
                p1.StartInfo.CreateNoWindow = true;
                p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p1.Start();
                p1.WaitForExit();
                p1.Close();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (File.Exists(path1))
                    File.Delete(path1);
                if (File.Exists(path + filename))
                    File.Delete(path + filename);


            }
        }
    }

    public enum UDTRepeatDirection
    {
        Horizontal = 1,
        Vertical = 2
    }
}
