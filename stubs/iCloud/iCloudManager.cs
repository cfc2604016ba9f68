// Stand-in for Stan's Assets iOS Native: iCloudManager, whose cloud store keeps nothing.
public class iCloudManager : SA.Common.Pattern.Singleton<iCloudManager>
{
    public void setData(string key, byte[] data)
    {
    }
}
