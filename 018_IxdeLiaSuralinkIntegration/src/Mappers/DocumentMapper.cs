using IxdeLia.SuralinkIntegration.ViewModels;
using FileInfo = IxdeLia.SuralinkIntegration.SuraLinkApi.Models.EngagementFiles.FileInfo;

namespace IxdeLia.SuralinkIntegration.Mappers
{
    /// <summary>
    /// Turns a SuraLink file into a document row; text fields are never null, so search can run on them.
    /// </summary>
    public static class DocumentMapper
    {
        public static DocumentViewModel ToViewModel(FileInfo file)
        {
            return new DocumentViewModel
            {
                Id = file.Id,
                Name = file.FileName ?? string.Empty,
                RequestId = file.RequestId,
                CreatedOn = file.CreatedAt?.ToShortDateString() ?? string.Empty,
                FileType = file.FileType ?? string.Empty,
                FileSize = file.FileSize >= 1024 * 1024 ? $"{file.FileSize / (1024.0 * 1024):0.#} MB" : $"{(file.FileSize + 1023) / 1024} KB"
            };
        }
    }
}
