/*
 * Converts each SVG drawing in the parent folder of the executable's folder into a PNG with the
 * same base name, skipping drawings that already have one. Main trims the last folder from
 * _DIRECTORY, lists the matching drawings and calls NewConversion for each one that still lacks a
 * raster, printing a colored status for it. If any conversion fails, the shared _HAS_FAILED flag
 * makes the program launch a new instance of itself before exiting.
 */
using System;
using System.IO;
using System.Reflection;
using Svg;

namespace defloration
{
    class Program
    {
        public static string _DIRECTORY = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        public static string _SEARCH_EXTENSION = "svg";
        public static string _TARGET_EXTENSION = "png";

        public static bool _HAS_FAILED = false;

        static void Main()
        {
            // Example: "C:\tools\bin" splits with last segment "bin", so to_cut is "\bin" (4
            // characters) and _DIRECTORY becomes "C:\tools".
            string[] segments = _DIRECTORY.Split(Path.DirectorySeparatorChar);
            string to_cut = Path.DirectorySeparatorChar + segments[segments.Length - 1];
            _DIRECTORY = _DIRECTORY.Substring(0, _DIRECTORY.Length - to_cut.Length);

            string[] __FILES = GetFilesInDirectory();
            int __TOTAL_FILES = __FILES.Length;
            int i = 0;

            // With no drawings found, a message is printed and the process exits with code 0
            // before the loop.
            if (__TOTAL_FILES == 0)
            {
                outputError("NADA A CONVERTER");
                System.Environment.Exit(0);
            }
            while (__TOTAL_FILES > i)
            {
                string fileName = GetFileName(__FILES[i]);
                fileName = Path.GetFileNameWithoutExtension(fileName);
                Console.Write("CONVERTENDO " + fileName + " (DIR: " + __FILES[i] + ") ... ");

                // Drawings whose PNG already exists get no status text, so a rerun converts only
                // what is still missing.
                if (!(FileExists(__FILES[i])))
                {
                    if (NewConversion(__FILES[i], fileName))
                    {
                        outputSucess("OK");
                    } else
                    {
                        outputError("ERRO");
                        _HAS_FAILED = true;
                    }
                }

                Console.Write("\r\n");
                i++;
            }

            // The relaunched process skips the PNGs just written and tries again only the drawings
            // that still lack one.
            if (_HAS_FAILED) System.Diagnostics.Process.Start(Assembly.GetExecutingAssembly().Location);
            System.Environment.Exit(0);
        }

        static string[] GetFilesInDirectory()
        {
            string searchQuery = "*." + _SEARCH_EXTENSION;
            return Directory.GetFiles(_DIRECTORY, searchQuery, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns the text after the last separator; Main then strips the extension.
        /// </summary>
        static string GetFileName(string path)
        {
            string[] segments = path.Split(Path.DirectorySeparatorChar);
            return segments[segments.Length - 1];
        }

        static bool FileExists(string file)
        {
            // Looks for the raster beside the drawing.
            string newFileName = Path.ChangeExtension(file, _TARGET_EXTENSION);
            return File.Exists(newFileName);
        }

        /// <summary>
        /// Draws once at the document's own size to read its width and height, then draws again at
        /// those dimensions and saves the result as PNG. Any exception, such as one from opening or
        /// saving, becomes false instead of propagating.
        /// </summary>
        static bool NewConversion(string file, string name)
        {
            try
            {
                // Because the search is top-level only, this is the same path that FileExists
                // checks.
                string newFileName = _DIRECTORY + Path.DirectorySeparatorChar + name + "." + _TARGET_EXTENSION;
                var svgDocument = SvgDocument.Open(file);
                using (var bitmap = svgDocument.Draw())
                {
                    var width = bitmap.Width;
                    var height = bitmap.Height;
                    using (var raster = svgDocument.Draw(width, height))
                    {
                        raster.Save(newFileName, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                return true;
            } catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The color is reset after writing so that later output stays uncolored.
        /// </summary>
        static void outputSucess (String message)
        {
            Console.BackgroundColor = ConsoleColor.DarkGreen;
            Console.Write(message);
            Console.ResetColor();
        }

        static void outputError(String message)
        {
            Console.BackgroundColor = ConsoleColor.DarkRed;
            Console.Write(message);
            Console.ResetColor();
        }
    }
}
