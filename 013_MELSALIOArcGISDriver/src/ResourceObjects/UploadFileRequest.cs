namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  public class UploadFileRequest : Request
  {
    /// <summary>
    /// The file parameter is a multi-part post file parameter that contains the actual file as a multi-part input. This file may be a .sd file.
    /// </summary>
    /// <param name="filePath">The file path</param>
    public void File(string filePath)
    {
      // Stores the path string under "file", not the file's contents.
      Parameters.Set("file", filePath);
    }

    /// <summary>
    /// The description parameter can be used to describe the file being uploaded. The description is displayed in the description panel of the item details page.
    /// </summary>
    /// <param name="description">The description to be applied</param>
    public void Description(string description)
    {
      // Stored under the "description" parameter name.
      Parameters.Set("description", description);
    }
  }
}
