using System.Threading.Tasks;

namespace Norrabex.Common.Interface
{
    /// <summary>
    /// Reads and resizes a picked photo; the platform project implements it.
    /// </summary>
    public interface IMediaService
    {
        Task<byte[]> GetMediaInBytes(string filePath);
        Task<byte[]> ResizeImage(byte[] imageData, float width, float height);
    }
}
