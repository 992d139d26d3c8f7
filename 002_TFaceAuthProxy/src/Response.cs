/*
 * Holds a face-match percentage string and a face-found flag.
 */
namespace TFaceAuthProxy
{
    public class Response
    {
        public string face_authenticated_percentage { get; set; }
        public bool face_found_in_image { get; set; }
    }
}
