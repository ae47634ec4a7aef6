namespace twitterAPforSV.Model
{
    /// <summary>
    /// デコードとチェック
    /// </summary>
    public delegate object DecAndCheck(string inString);


}
