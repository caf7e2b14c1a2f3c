using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace InstInterface
{
    /// <summary>
    /// Сборник вспомогательных методов.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Тексты сообщений по их ключам.
        /// </summary>
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { "up_xmlimport", "Import of XML settings" },
            { "up_xmlimport_error_fulldecsripotn", "Error while importing the whole XML file: " },
            { "up_xmlimport_error_xmlnodedescript", "Error while importing an XML node: " }
        };

        /// <summary>
        /// Возвращает текст сообщения по его ключу.
        /// </summary>
        public static string getString(string key)
        {
            return strings[key];
        }

        /// <summary>
        /// Клонирует все элементы списка.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<T> Clones<T>(List<T> source) where T:ICloneable
        {
            var result = new List<T>();
            foreach (var item in source)
            {
                result.Add((T)item.Clone());
            }
            return result;

        }

        /// <summary>
        /// Сравнивает содержимое двух списков, попарно сравнивая их элементы.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns>Если хотя бы один элемент из списка source окажется не равен соответствующему элементу в списке target, 
        /// вернёт false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Compare<T>(List<T> source, List<T> target) where T : IComparable
        {
            if (source == null) return target == null;

            if (target == null) return false;

            var result = true;            
            if (source.Count != target.Count) return false;

            for (var i = 0; i < source.Count; i++)
            {                
                result &= (source[i].CompareTo(target[i]) == 0);                               
            }
            return result;
        }

        /// <summary>
        /// Собирает все значения списка в одну строку с разделителем.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string JoinToString<T>(List<T> source, string separator)
        {
            return string.Join(separator,source.ConvertAll< string>(t => t.ToString()).ToArray());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> SplitToList(string source,string separator) {
            return new List<string>(source.Split( new string[] { separator },StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Возвращает расположение каталога Program Files x86 в зависимости от битности ОС.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ProgramFilesx86() {
            return OSVersionInfo.OSBits == OSVersionInfo.SoftwareArchitecture.Bit64 ?
                Environment.GetEnvironmentVariable("ProgramFiles(x86)")
                : Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// Простое определение кодировки файла: UTF8 или кодировка по умолчанию.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>Если в первом символе файла содержится значение 239 и во втором 187 и в третьем 191, 
        /// вернёт кодировку UTF8. В противном случае - кодировку по умолчанию.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Encoding DetectEncodingUtf8OrAnsi(string fileName)
        {
            var result = Encoding.Default;

            byte[] bytes = new byte[3];
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                fs.Read(bytes, 0, 3);
            }

            if (bytes.Length < 3) return result;
            if (bytes[0] == 239 && bytes[1] == 187 && bytes[2] == 191)
            {
                result = Encoding.UTF8;
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Copy(string pathSource, string pathTarget, string hasExtensions, string notEndWith) {
            try
            {
                var includeExts = new List<string>();
                var exclude = new List<string>();

                if (!string.IsNullOrEmpty(hasExtensions))
                    includeExts.AddRange(hasExtensions.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries));


                if (!string.IsNullOrEmpty(notEndWith)){
                    exclude.AddRange(notEndWith.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries));
                }

                if (DotNet4Replacement.Linq.Any(exclude, pathSource.EndsWith))
                    return;


                if ((File.GetAttributes(pathSource) & FileAttributes.Directory) == FileAttributes.Directory)
                {

                    if (!Directory.Exists(pathTarget))
                        Directory.CreateDirectory(pathTarget);

                    var files = Directory.GetFileSystemEntries(pathSource);

                    for (var i = 0; i < files.Length; i++)
                    {
                        var filePath = files[i];

                        Copy(filePath, pathTarget + "\\" + Path.GetFileName(filePath), hasExtensions, notEndWith);
                    }

                }
                else
                {
                    if (includeExts.Count > 0)
                        if (DotNet4Replacement.Linq.Aggregate(includeExts, false, (current, ext)
                            => current | (Path.GetExtension(pathSource) == ext)) == false)
                            return;


                    File.Copy(pathSource, pathTarget, true);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
