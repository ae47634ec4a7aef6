/*
 * Channel item type whose constructor only forwards its arguments to TwMngItemBase.
 */
using twitterAPforSV.Common;

namespace twitterAPforSV.Model
{
    public class TwMngItemRecommend : TwMngItemBase
    {

        public TwMngItemRecommend(int id, AppData.SearchTweetData appSrchData) : base(id, appSrchData)
        {
        }
    }
}
