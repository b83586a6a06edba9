namespace CustomerPortal.Application.Shared.Dto.Comment;

public class CommentDto
{
    public string? Id { get; set; }
    public AuthorDto? Author { get; set; }
    public string? AuthorIcon { get; set; }
    public string? CommentAsHtml { get; set; }
    public DateTime? Created { get; set; }
}

/// <summary>
/// Who wrote a comment; Id is the user's id as text.
/// </summary>
public class AuthorDto
{
    public string? Id { get; set; }
    public string? UserName { get; set; }
}

public class CreateCommentDto
{
    public string? IssueKey { get; set; }
    public string? Body { get; set; }
}
