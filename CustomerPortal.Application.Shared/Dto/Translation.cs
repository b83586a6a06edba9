namespace CustomerPortal.Application.Shared.Dto.Translation;

/// <summary>
/// A translation file: TranslationJson holds the nested texts, such as {"PHRASES":{"WELCOME":"…"}}.
/// </summary>
public class TranslationDto
{
    public string? Language { get; set; }
    public object? TranslationJson { get; set; }
}
