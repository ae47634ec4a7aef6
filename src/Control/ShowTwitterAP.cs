namespace twitterAPforSV.Control
{
    /// <summary>
    /// 表示切替
    /// </summary>
    public delegate void ShowTwitterAP(bool show);


}
