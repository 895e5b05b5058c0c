namespace RALVAVEX.ExternalApi.Models.Request.Spider;

/// <summary>爬虫服务配置</summary>
public class SpiderOptions
{
}
