namespace CustomerPortal.Application.Shared.Dto.Attatchment;

/// <summary>
/// A stored file: EncodedUrl points at it once saved, Base64 holds a new upload until then.
/// </summary>
public class AttachmentsDto
{
    public int Id { get; set; }
    public string? FileName { get; set; }
    public long FileSize { get; set; }
    public string? MimeType { get; set; }
    public string? Base64 { get; set; }
    public string? EncodedUrl { get; set; }
    public bool ShouldUpdate { get; set; }
    public DateTime? Created { get; set; }
}

public class UploadAttachmentInfoDto
{
    public string? Name { get; set; }
    public long Size { get; set; }
    public string? ContentType { get; set; }
    public string? Base64Content { get; set; }
}

public class DownloadAttachmentDto
{
    public string? DownloadUrl { get; set; }
    public string? DownloadName { get; set; }
}

/// <summary>
/// One piece of a file upload; Offset places Data within the file named FileName.
/// </summary>
public class FileChunk
{
    public string? FileName { get; set; }
    public long Offset { get; set; }
    public byte[]? Data { get; set; }
    public bool FirstChunk { get; set; }
}
