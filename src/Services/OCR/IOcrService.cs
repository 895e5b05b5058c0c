namespace RALVAVEX.ExternalApi.Services.OCR;

/// <summary>OCR服务</summary>
public interface IOcrService
{
}
