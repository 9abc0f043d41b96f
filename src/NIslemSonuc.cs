/*
 * Outcome of a job: a success flag plus a message for reporting it.
 */
namespace MelveTra._00
{
    public class NIslemSonuc
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
