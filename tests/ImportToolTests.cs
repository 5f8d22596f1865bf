/*
 * Runs the built image import tool under Mono on pictures written to a fresh temporary folder
 * tree. It then reads the picture columns of BicycleProduct through SqlClient to see what the tool
 * stored. Pictures are told apart by width, which Width reads back by decoding the stored bytes.
 * One test expects a valid set to fill the first two products in name order. The other expects an
 * unsupported file to stop the whole import and leave every row as it was.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The built import tool run as a user runs it, from a folder its relative path expects, against the running stand-in.</summary>
    public class ImportToolTests
    {
        static string RepositoryRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs from the test binaries until a folder holds the solution file; if none does,
            // Parent reaches null and the loop throws.
            while (!File.Exists(Path.Combine(folder.FullName, "eCommerceProductGrid.slnx")))
                folder = folder.Parent;
            return folder.FullName;
        }

        /// <summary>Writes each picture (a name and its format) into eCommerceProductGrid/GridImages three levels
        /// above a new working folder, each of another width, runs the tool there and returns what it printed.</summary>
        static string Import(params (string Name, ImageFormat Format)[] pictures)
        {
            string top = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string images = Directory.CreateDirectory(Path.Combine(top, "eCommerceProductGrid", "GridImages")).FullName;
            string work = Directory.CreateDirectory(Path.Combine(top, "a", "b", "c")).FullName;
            for (int i = 0; i < pictures.Length; i++)
                using (var bitmap = new Bitmap(10 + i, 8))
                    bitmap.Save(Path.Combine(images, pictures[i].Name), pictures[i].Format);

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(RepositoryRoot(), "002_eCommerceProductGrid", "src",
                                             "DatabaseImageInsert", "bin", "Debug", "DatabaseImageInsert.exe") + "\"")
            {
                WorkingDirectory = work,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Under this setting Mono matches file names without regard to case and accepts either
            // path separator.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process tool = Process.Start(start))
            {
                // Closing standard input makes any console read by the tool return at once instead
                // of waiting.
                tool.StandardInput.Close();
                string output = tool.StandardOutput.ReadToEnd();
                tool.WaitForExit();
                Directory.Delete(top, true);
                return output;
            }
        }

        /// <summary>Each product's picture columns: names, content type and the widths of the stored pictures.</summary>
        static List<string> PictureRows()
        {
            var rows = new List<string>();
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["BicycleDatabase"].ConnectionString))
            using (var command = new SqlCommand("SELECT GridPageImageName, ProductPageImageName, ImageContentType, GridPageImage, ProductPageImage FROM BicycleProduct ORDER BY ProductID", connection))
            {
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(string.Join(" ", reader[0], reader[1], reader[2], Width(reader[3]), Width(reader[4])));
            }
            return rows;
        }

        static string Width(object picture) =>
            picture is byte[] bytes ? new Bitmap(new MemoryStream(bytes)).Width.ToString() : "none";

        [Fact]
        public void PicturesAreImportedInNameOrderTwoPerProduct()
        {
            List<string> before = PictureRows();

            string output = Import(("b.v2small.gif", ImageFormat.Gif), ("A.PNG", ImageFormat.Png),
                                   ("b.v2.jpeg", ImageFormat.Jpeg), ("Asmall.JPG", ImageFormat.Jpeg));

            Assert.Equal("Files imported successfully", output.Trim());
            List<string> after = PictureRows();
            // Sorted by name, Asmall.JPG (13) and A.PNG (11) fill product 1, and the b.v2 pair
            // (10, 12) fills product 2. The content type is that of the small picture, JPEG and
            // GIF.
            Assert.Equal("Asmall.JPG A.PNG image/jpeg 13 11", after[0]);
            Assert.Equal("b.v2small.gif b.v2.jpeg image/gif 10 12", after[1]);
            Assert.Equal(before.Skip(2), after.Skip(2));
        }

        [Fact]
        public void AFileOfAnUnknownExtensionImportsNothing()
        {
            List<string> before = PictureRows();

            string output = Import(("c.png", ImageFormat.Png), ("csmall.png", ImageFormat.Png), ("d.bmp", ImageFormat.Bmp));

            // The two valid PNGs are not stored either: one file of unknown type leaves every row
            // unchanged.
            Assert.Contains("ERROR: Invalid MIME content type", output);
            Assert.EndsWith("No files imported.", output.Trim());
            Assert.Equal(before, PictureRows());
        }
    }
}
