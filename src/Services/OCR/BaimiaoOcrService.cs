namespace RALVAVEX.ExternalApi.Services.OCR;

/// <summary>白描OCR服务</summary>
public class BaimiaoOcrService : IOcrService
{
}
