using System;
using System.Data.SqlClient;
using System.IO;
using System.Configuration;
using System.Drawing;
using System.Linq;

namespace DatabaseImageInsert {
    /// <summary>
    /// Insert image from the hard drive to the database
    /// </summary>
    class Program {
        public string GetMimeContentType(string filename) {
            // The extension is everything after the last dot, in any case: "a.b.PNG" yields "png".
            int dotIndex = filename.LastIndexOf('.');
            string extension = filename.Substring(dotIndex + 1, filename.Length - dotIndex - 1);
            string MimeType = string.Empty;

            switch (extension.ToLowerInvariant()) {
                case "jpg":
                    MimeType = "image/jpeg";
                    break;
                case "jpeg":
                    MimeType = "image/jpeg";
                    break;
                case "gif":
                    MimeType = "image/gif";
                    break;
                case "png":
                    MimeType = "image/png";
                    break;
                default:
                    throw new ApplicationException("Invalid MIME content type");
            }

            return MimeType;
        }

        /// <summary>
        /// Imports all image files in the GridImages to the database
        /// </summary>
        public string ImportFileToDatabase() {
            //Get connect with database
            using (SqlConnection myConnection = new SqlConnection(
                   ConfigurationManager.ConnectionStrings["BicycleDatabase"].ConnectionString)) {
                //Instance variable
                SqlTransaction pTrans = null;
                SqlCommand updateCommand = myConnection.CreateCommand();
                // The path is relative to the working directory, so the tool must be run from its
                // build output folder.
                DirectoryInfo images = new DirectoryInfo(@"..\..\..\eCommerceProductGrid\GridImages");
                int recordIndexer = 1;
                int fileIndex = 0;

                //Insert image data to the database
                try {
                    myConnection.Open();

                    //SqlTransaction that allows transaction data to entrance
                    pTrans = myConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);

                    // The command must be enlisted in the transaction before it runs. SqlClient
                    // rejects commands on a connection that has a pending local transaction unless
                    // they are enlisted.
                    updateCommand.Transaction = pTrans;

                    //Read all file in GridImages, in ordinal name order (GetFiles gives directory order)
                    foreach (FileInfo image in images.GetFiles().OrderBy(file => file.Name, StringComparer.Ordinal)) {
                        //Check thumb folder don't insert to database
                        if (image.Name != "Thumbs.db") {
                            //Clear parameter
                            updateCommand.Parameters.Clear();

                            //Variable
                            MemoryStream memStream = new MemoryStream();
                            // Bitmap keeps the source file locked until it is disposed; the using block
                            // disposes it even when a later step throws.
                            using (Bitmap bitmap = new Bitmap(image.FullName)) {

                                //Memory steam save bitmap instead of file to database
                                bitmap.Save(memStream, bitmap.RawFormat);

                                //Save data to varbinary data type in datatbase
                                byte[] imageInformation = memStream.ToArray();

                                //Images named "small" go to the grid page columns, all others to the product page columns
                                int dotIndex = image.Name.LastIndexOf('.');
                                // Tests the part of the name before the extension's dot:
                                // "bike1small.jpg" ends with "small" and goes to the grid columns.
                                if (image.Name.Substring(0, dotIndex).ToLower().EndsWith("small")) {
                                    updateCommand.CommandText = @"UPDATE BicycleProduct
                                                                SET GridPageImage = @GridPageImage, GridPageImageName = @GridPageImageName,
                                                                ImageContentType = @ImageContentType WHERE ProductId = @ProductId";

                                    updateCommand.Parameters.Add("@GridPageImage", System.Data.SqlDbType.Image);
                                    updateCommand.Parameters["@GridPageImage"].Value = imageInformation;


                                    // A varchar(25) parameter means file names longer than 25
                                    // characters are truncated or rejected by the server.
                                    updateCommand.Parameters.Add("@GridPageImageName", System.Data.SqlDbType.VarChar, 25);
                                    updateCommand.Parameters["@GridPageImageName"].Value = image.Name;

                                    updateCommand.Parameters.Add("@ImageContentType", System.Data.SqlDbType.VarChar, 15);
                                    updateCommand.Parameters["@ImageContentType"].Value = GetMimeContentType(image.Name);
                                } else {
                                    updateCommand.CommandText = @"UPDATE BicycleProduct
                                                                SET ProductPageImage = @ProductPageImage,
                                                                ProductPageImageName = @ProductPageImageName, ImageContentType = @ImageContentType
                                                                WHERE ProductId = @ProductId";

                                    updateCommand.Parameters.Add("@ProductPageImage", System.Data.SqlDbType.Image);
                                    updateCommand.Parameters["@ProductPageImage"].Value = imageInformation;


                                    updateCommand.Parameters.Add("@ProductPageImageName", System.Data.SqlDbType.VarChar, 25);
                                    updateCommand.Parameters["@ProductPageImageName"].Value = image.Name;

                                    updateCommand.Parameters.Add("@ImageContentType", System.Data.SqlDbType.VarChar, 15);
                                    updateCommand.Parameters["@ImageContentType"].Value = GetMimeContentType(image.Name);
                                }

                                // This is added after the branch so both UPDATE statements share one
                                // ProductId parameter. The Clear call above stops parameters from the
                                // previous file from piling up.
                                updateCommand.Parameters.Add("@ProductId", System.Data.SqlDbType.Int);
                                updateCommand.Parameters["@ProductId"].Value = recordIndexer;

                                //Execute SQL Command
                                updateCommand.ExecuteNonQuery();

                                // Every second processed file advances the product id, so the pair for
                                // ProductId 1 is the first two files, ProductId 2 the next two, and so
                                // on. With files A, B, C, D: A and B update product 1, C and D update
                                // product 2. The name order keeps each product's two pictures next to
                                // each other, and Thumbs.db is excluded so it does not shift the count.
                                if (++fileIndex % 2 == 0) {
                                    recordIndexer += 1;
                                }
                            }
                        }
                    }

                    // Commit only runs after every file has been updated, so a single failure
                    // leaves the table unchanged.
                    pTrans.Commit();
                } catch (Exception e) {
                    // Rollback can itself fail, for example when the connection is already broken.
                    // That error is only reported so the original error message still prints
                    // below.
                    try {
                        if (pTrans != null) {
                            pTrans.Rollback();
                        }
                    } catch (SqlException sqlError) {
                        if (pTrans.Connection != null) {
                            Console.WriteLine("An exception of type " + sqlError.GetType() +
                                              " was encountered while attempting to roll back the transaction.");
                        }
                    }

                    Console.WriteLine("ERROR: " + e.Message);
                    return "No files imported.";
                }

                return "Files imported successfully";
            }
        }

        static void Main() {
            //Create instance of program object
            Program programObject = new Program();
            Console.WriteLine(programObject.ImportFileToDatabase());
            Console.Read();
        }
    }
}
