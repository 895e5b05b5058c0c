namespace RALVAVEX.ExternalApi.Models.Request.OCR;

/// <summary>OCR服务配置</summary>
public class OCROptions
{
}
