/// <summary>
/// One asset bundle entry of the bundle checksum file (an empty &lt;bundle /&gt; element).
/// </summary>
public class BundleCRCData
{
}
