//The arguments of the FB.Feed call that FacebookManager.CallFBFeed makes, kept while Facebook logs in.
public class FacebookFeedData
{
    public string FeedToId;
    public string FeedLink;
    public string FeedLinkName;
    public string FeedLinkCaption;
    public string FeedLinkDescription;
    public string FeedPicture;
    public string FeedMediaSource;
    public string FeedActionName;
    public string FeedActionLink;
    public string FeedReference;
}
