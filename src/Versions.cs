/*
 * One entry of the downloaded list: a file name and its expected MD5.
 */
namespace SolvaTra
{
    public class Versions
    {
        public string fichier { get; set; }
        public string md5 { get; set; }
    }
}
