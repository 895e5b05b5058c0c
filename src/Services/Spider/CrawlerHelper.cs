namespace RALVAVEX.ExternalApi.Services.Spider;

/// <summary>爬虫帮助类</summary>
public class CrawlerHelper
{
}
