/*
 * Loads, caches and downloads images for Unity sprites and textures, and hands each result to
 * caller callbacks that carry an integer ID. Built-in avatars are cut from a resource sheet by
 * fixed rectangles. Other images come from the temporary cache path or DataStorage first, and from
 * the network only when both miss. Downloads run one at a time. _toDownload holds one
 * ImageToDownload per URL, and every caller waiting on that URL adds its callback to that entry.
 * When a download ends, ImageFinishedDownload fires the callbacks and starts the next queued
 * entry. Failed downloads are retried through TryRetryImageDownload and WaitForRetry, and a URL
 * that keeps failing is added to BadURLS.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets;
using ThreadNinja;
using System.Collections;

public sealed class ImageManager
{
    private ImageManager()
    {
        _toDownload = new Dictionary<string, ImageToDownload>();
    }

    private const int MAXNUMTHREADS = 0;
    private MonoBehaviour _monoBehavior;
    /// <summary>
    /// Count of downloads in flight. New downloads start only when it is zero or less, which limits
    /// the manager to one active request. It is incremented when a request starts, and decremented
    /// in ImageFinishedDownload or WaitForRetry.
    /// </summary>
    private int _runningCount = 0;
    /// <summary>
    /// Keyed by the relative URL. An entry stays here while it waits or downloads, and is removed
    /// once it finishes or while it waits for a retry.
    /// </summary>
    private Dictionary<string, ImageToDownload> _toDownload;
    /// <summary>
    /// Cache of file names that DataStorage reports as saved. PreloadImage reloads it whenever it
    /// is null or empty, so an empty disk triggers a reload on every call.
    /// </summary>
    private List<string> _listOfSavedImages;
    /// <summary>
    /// Running total, in seconds of realtimeSinceStartup, of time spent inside PreloadImage and
    /// ImageFinishedDownload. It is never reset, so the value logged is cumulative.
    /// </summary>
    public float Timespent = 0f;

    /// <summary>
    /// URLs that failed more than the allowed retries. WaitForRequest ends these at once without
    /// sending a request, so their callbacks never fire.
    /// </summary>
    public List<string> BadURLS = new List<string>();

    /// <summary>
    /// Built from a Resources texture in SetMonoBehavior. CheckForValidImage returns this sprite's
    /// texture in place of images that failed to load.
    /// </summary>
    public Sprite DefaultSprite;
    public Texture2D DefaultTexture;


    /// <summary>
    /// Eagerly created singleton. The private constructor forces all access through Instance.
    /// </summary>
    private static readonly ImageManager _instance = new ImageManager();

    public static ImageManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Stores the MonoBehaviour that hosts every coroutine this class starts. It must run before
    /// GetOnlineImageOrFile or PreloadImage, because only GetAvatar falls back to Main.Instance
    /// when the host is unset.
    /// </summary>
    public void SetMonoBehavior(MonoBehaviour monoBehavior)
    {
        _monoBehavior = monoBehavior;

        Texture2D spriteTexture = new Texture2D(0, 0, TextureFormat.RGBA32, false);

        // The texture created above is replaced by this load. The resource must exist as a
        // Texture2D, because its width is read next without a null check.
        spriteTexture = Resources.Load("Textures/TF_Watermark_V34") as Texture2D;


        var width = spriteTexture.width;
        var height = spriteTexture.height;
    
        // The default sprite covers the whole texture, from (0,0) to the texture's own width and
        // height.
        DefaultSprite = CreateSpriteFromTexture(spriteTexture, 0, 0, width, height);
        DefaultTexture = DefaultSprite.texture;
    }

    /// <summary>
    /// Callback for every image request. Depending on the request flags, either the sprite or the
    /// texture may be null, and id echoes the caller's ID so one handler can serve many requests.
    /// </summary>
    public delegate void ReturnFunction(Sprite sprite, int id, Texture2D texture);

    /// <summary>
    /// Pairs a callback with the ID it must receive, so one download entry can notify several
    /// callers with their own IDs.
    /// </summary>
    public class ReturnFunctionClass
    {
        public ReturnFunction returnFunc;
        public int ID;
    }

    /// <summary>
    /// One pending or running image request. The same object moves through queueing, retries and
    /// completion, so its callback list and retry count persist across attempts.
    /// </summary>
    public class ImageToDownload
    {
        public ImageToDownload()
        {
        }

        /// <summary>
        /// Set true only when GetImageFromOnline starts this entry. ImageFinishedDownload picks the
        /// next entry among those still false.
        /// </summary>
        public bool IsDownloading { get; set; }
        public string URL { get; set; }
        public string FileName { get; set; }
        public List<ReturnFunctionClass> ReturnFunctions { get; set; }
        public Sprite Sprite { get; set; }
        public Texture2D texture { get; set; }
        public bool IncludeSprite { get; set; }
        /// <summary>
        /// When a sprite is built, this decides whether the texture is also stored. The
        /// texture-only path sets it to true itself.
        /// </summary>
        public bool ReturnTexure { get; set; }
        public bool SaveImage { get; set; }
        /// <summary>
        /// Incremented by WaitForRetry before each new attempt. TryRetryImageDownload gives up once
        /// it exceeds 2.
        /// </summary>
        public int Retries { get; set; }
    }

    /// <summary>
    /// Maps an avatar type number to a rectangle on a Resources sheet and slices it in a coroutine.
    /// The result arrives later through func, with spriteType echoed back as the ID.
    /// </summary>
    public void GetAvatar(int spriteType, ReturnFunction func)
    {
        // Unlike the other entry points, this method fills in the coroutine host itself when
        // SetMonoBehavior has not run.
        if (_monoBehavior == null)
        {
            _monoBehavior = Main.Instance;
        }
        // The int is cast without a range check. Values outside the named cases reach the default
        // branch.
        SpriteTypes enumNodeType = (SpriteTypes)spriteType;

        switch (enumNodeType)
        {
            // Every case uses the same sheet and a 240 by 240 size and differs only in the x and y
            // passed to GetSprite. For example, Avatar9 reads at x 244 and y 1806.
            case SpriteTypes.Avatar1:
               _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 2, 1806, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar2:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 2, 1564, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar3:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 2, 1322, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar4:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 2, 1080, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar5:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 2, 838, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar6:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 2, 596, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar7:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 2, 354, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar8:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 2, 112, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar9:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 244, 1806, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar10:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 244, 1564, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar11:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 244, 1322, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar12:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 244, 1080, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar13:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 244, 838, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar14:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 244, 596, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar15:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 244, 354, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar16:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 244, 112, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar17:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 486, 1806, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar18:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 486, 1564, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar19:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 486, 1322, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar20:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 486, 1080, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar21:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 486, 838, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar22:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 486, 596, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar23:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 486, 354, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar24:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 486, 112, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar25:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 728, 1806, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar26:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 728, 1564, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar27:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 728, 1322, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar28:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 728, 1080, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar29:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 728, 838, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar30:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 728, 596, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar31:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 728, 354, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar32:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 728, 112, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar33:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 970, 1806, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar34:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 970, 1564, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar35:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 970, 1322, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar36:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 970, 1080, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar37:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 970, 838, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar38:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 970, 596, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar39:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 970, 354, 240, 240, func, spriteType));
                break;
            case SpriteTypes.Avatar40:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 970, 112, 240, 240, func, spriteType));
                break;
            // The only case that reads a different resource, and the only one with a 242-pixel
            // height.
            case SpriteTypes.AvatarBlank:
                _monoBehavior.StartCoroutine(GetSprite("Textures/DefaultAvatar", 4, 266, 240, 242, func, spriteType));
                break;
            // Unknown values get the same rectangle as Avatar1, so the caller still receives a
            // sprite.
            default:
                _monoBehavior.StartCoroutine(GetSprite("Textures/Avatars", 2, 1806, 240, 240, func, spriteType));
                break;
        }
    }

    /// <summary>
    /// Coroutine that loads the named resource, slices the rectangle (x, y, w, h) out of it with
    /// SpriteSlicer, and passes both the slice and the full sheet texture to returnFunc.
    /// </summary>
    IEnumerator GetSprite(string filename, int x, int y, int w, int h, ReturnFunction returnFunc, int id)
    {
        Texture2D spriteTexture = new Texture2D(0, 0, TextureFormat.RGBA32, false);

        spriteTexture = Resources.Load(filename) as Texture2D;

        // The waits at the end of the frame spread the load and the slice over separate frames
        // before the callback runs.
        yield return new WaitForEndOfFrame();

        Rect spriteRect = new Rect(x, y, w, h);

        var tSprite = SpriteSlicer.sliceTexture(spriteTexture, spriteRect);
        yield return new WaitForEndOfFrame();

        returnFunc(tSprite, id, spriteTexture);
    }

    /// <summary>
    /// Completes one entry. It fires its callbacks, removes it from _toDownload and, if any entry
    /// has not yet started, starts the first one. This keeps the one-at-a-time chain going.
    /// </summary>
    private void ImageFinishedDownload(ImageToDownload imageToDownload)
    {
        var startTime = Time.realtimeSinceStartup;

        // Releases the slot taken when this entry started. Without this, _runningCount would block
        // every later download.
        _runningCount--;

        foreach (var func in imageToDownload.ReturnFunctions)
        {
            if (func != null)
            {
                // Callbacks are skipped when nothing was produced, as for BadURLS entries or
                // payloads of 2 bytes or fewer without a sprite. Those callers are not notified of
                // the failure.
                if (imageToDownload.texture != null || imageToDownload.Sprite != null)
                {
                    func.returnFunc(imageToDownload.Sprite, func.ID, imageToDownload.texture);
                }

            }
        }

        LoggingManager.Instance.LogEvent("Image finished downloading");

        // A retried entry was already removed by TryRetryImageDownload. In that case this check
        // fails and no next entry is started from here.
        if (_toDownload.ContainsKey(imageToDownload.URL))
        {
            _toDownload.Remove(imageToDownload.URL);

            if (_toDownload.Count > 0)
            {
                if (_toDownload.Any(x => x.Value.IsDownloading == false))
                {
                    LoggingManager.Instance.debugLog("starting next one");

                    // Entries are taken in the dictionary's enumeration order, not in a guaranteed
                    // request order.
                    var nextUrl = _toDownload.First(x => x.Value.IsDownloading == false).Value;

                    _runningCount++;


                    // The slot count is raised before the coroutine starts, matching the increment
                    // in GetImageFromOnline. The coroutine is started through ThreadNinja's
                    // StartCoroutineAsync.
                    _monoBehavior.StartCoroutineAsync(WaitForRequest(false, nextUrl, nextUrl.IncludeSprite));
                }
            }
        }

        // Adds only this call's elapsed time to the running total. The logged figure is the total,
        // not this call's duration.
        Timespent = Timespent + (Time.realtimeSinceStartup - startTime);
        LoggingManager.Instance.LogEvent(string.Format("Time to remove image {0} data from list was {1}", imageToDownload.FileName, Timespent));
    }

    /// <summary>
    /// Ensures an image will exist on disk without returning it. It returns 1 if the file name is
    /// already saved, 2 if the URL is already queued, and 0 after the download is started or
    /// queued.
    /// </summary>
    public int PreloadImage(string url, string filename, ReturnFunctionClass returnFunction = null)
    {
        var startTime = Time.realtimeSinceStartup;

        if (_listOfSavedImages == null || _listOfSavedImages.Count == 0)
        {
            LoggingManager.Instance.LogEvent("Beginning load of the list of saved images");
            _listOfSavedImages = DataStorage.Instance.GetListOfSavedImages();
            LoggingManager.Instance.LogEvent("Finished loading list of saved images");
        }

        // The saved-list check uses the file name, while the queue check below uses the URL, so
        // both keys must match what the callers pass.
        if (_listOfSavedImages.Contains(filename))
        {
            return 1;
        }

        //Check if in the queue to download, if so don't try it again

        if (_toDownload.ContainsKey(url))
        {
            // An existing entry keeps its own callbacks. The returnFunction given here is not
            // added to it.
            return 2;
        }

        //else download image
        ImageToDownload imageToDownload = new ImageToDownload()
        {
            URL = url,
            FileName = filename,
            IsDownloading = false,
            ReturnFunctions = new List<ReturnFunctionClass>(),
            IncludeSprite = false,
            SaveImage = true
        };

        // With no callback the image is still downloaded and saved, because SaveImage is true and
        // the entry's callback list stays empty.
        if (returnFunction != null)
        {
            imageToDownload.ReturnFunctions.Add(returnFunction);
        }

        // A 0 return does not promise a request was sent. If ImageURL is empty, GetImageFromOnline
        // returns without queueing.
        GetImageFromOnline(imageToDownload, false);

        Timespent = Timespent + (Time.realtimeSinceStartup - startTime);

        // The entry was built with IncludeSprite false, so callbacks get a texture and a null
        // sprite.
        return 0;
    }

    /// <summary>
    /// Delivers an image to returnFunction from disk when possible and from the network otherwise.
    /// getSprite and getTexture decide which of the two callback arguments are filled, and
    /// saveImage controls whether a download is written to disk.
    /// </summary>
    public void GetOnlineImageOrFile(string url, string fileName, ReturnFunction returnFunction, int ID, bool getTexture = false, bool getSprite = true, bool saveImage = true)
    {
        ImageToDownload imageToDownload = new ImageToDownload()
        {
            URL = url,
            FileName = fileName,
            ReturnFunctions = new List<ReturnFunctionClass>()
            {
                new ReturnFunctionClass()
                {
                    ID = ID,
                    returnFunc = returnFunction
                }
            },
            IsDownloading = false,
            IncludeSprite = getSprite,
            ReturnTexure = getTexture,
            SaveImage = saveImage
        };


        //Handles instance where an image is downloading but not added to list yet, but three loading are given same url. IN this case wait then get from disk
        if (!_toDownload.ContainsKey(url))
        {
            // When the URL is not queued, the disk is tried first. TryGetImage falls through to
            // the network itself if both disk sources miss.
            _monoBehavior.StartCoroutine(TryGetImage(returnFunction, ID, imageToDownload));
        }
        else
        {
            // When the URL is already queued, a download is in flight or pending, so this callback
            // is usually added to that entry instead of reading a half-written file.
            GetImageFromOnline(imageToDownload, true);
        }

    }

    /// <summary>
    /// Disk loader coroutine. It reads the temporary cache file on a background thread, falls back
    /// to DataStorage.LoadImage, and only then downloads. It decodes the bytes on the main thread
    /// and calls returnFunction with a sprite if IncludeSprite is set, or with only the texture
    /// otherwise.
    /// </summary>
    IEnumerator TryGetImage(ReturnFunction returnFunction, int ID, ImageToDownload imageToDownload)
    {
        DataStorage.Instance.SetFileName(imageToDownload.FileName);

        byte[] myTextByte = null;

        // A null file name ends the coroutine without calling returnFunction, so the caller gets
        // no answer.
        if (imageToDownload.FileName == null)
        {
            LoggingManager.Instance.debugLog("TryGetImage, Filename was null");
            yield break;
        }


        if (System.IO.File.Exists(Application.temporaryCachePath + "/" + imageToDownload.FileName))
        {
            yield return new WaitForEndOfFrame();

            // File I/O runs on its own background thread so a large read does not stall the frame.
            // Only the byte array is shared with the coroutine.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                myTextByte = System.IO.File.ReadAllBytes(DataStorage.Instance._temperaryFilePath + "/" + imageToDownload.FileName);

            });

            thread.Start();

            // Polling IsAlive once a frame joins the thread without blocking Unity's main thread.
            // myTextByte is read only after the thread has ended.
            while (thread.IsAlive)
            {
                yield return null;
            }
        }


        if (myTextByte != null)
        {
            Texture2D myText = new Texture2D(0, 0, TextureFormat.RGBA32, false);

            yield return new WaitForEndOfFrame();

            myText.LoadImage(myTextByte);

            // May return the default texture or null for an 8x8 decode. The sprite branch below
            // then passes a null sprite rather than slicing a null texture.
            myText = CheckForValidImage(myText, imageToDownload.FileName);

            yield return new WaitForEndOfFrame();

            // For a texture-only request the sprite argument is always null, even though a texture
            // is available.
            if (!imageToDownload.IncludeSprite)
            {
                returnFunction(null, ID, myText);
            }
            else
            {
                Sprite sprite = myText == null ? null : CreateSpriteFromTexture(myText, 0, 0, myText.width, myText.height);

                yield return new WaitForEndOfFrame();

                returnFunction(sprite, ID, myText);
            }
        }
        else
        {
            DataStorage.Instance.SetFileName(imageToDownload.FileName);
            myTextByte = DataStorage.Instance.LoadImage(imageToDownload.FileName);

            yield return new WaitForEndOfFrame();

            // Payloads of 10 bytes or fewer are treated as corrupt. The saved file is deleted and
            // the request goes online instead.
            if (myTextByte == null || myTextByte.Length <= 10)
            {
                DataStorage.Instance.DeleteSavedImage(imageToDownload.FileName);
                myTextByte = null;
            }


            if (myTextByte != null)
            {

                Texture2D myText = new Texture2D(0, 0, TextureFormat.RGBA32, false);

                yield return new WaitForEndOfFrame();

                myText.LoadImage(myTextByte);

                myText = CheckForValidImage(myText, imageToDownload.FileName);

                yield return new WaitForEndOfFrame();

                if (!imageToDownload.IncludeSprite)
                {
                    returnFunction(null, ID, myText);
                }
                else
                {
                    Sprite sprite = myText == null ? null : CreateSpriteFromTexture(myText, 0, 0, myText.width, myText.height);

                    yield return new WaitForEndOfFrame();

                    returnFunction(sprite, ID, myText);
                }
            }

            //Keep outside scenes eligble for re-download
            else
            {
                // includeSprite is passed as true, but when the download starts GetImageFromOnline
                // replaces it with the entry's own IncludeSprite.
                GetImageFromOnline(imageToDownload, true);
            }
        }
    }

    /// <summary>
    /// Synchronous variant for callers that need a texture at once. It reads the persistent image
    /// path, then DataStorage, and returns null when neither has usable bytes. It never downloads
    /// anything.
    /// </summary>
    public Texture2D ReturnTextureFromDisk(string fileName)
    {
        byte[] myTextByte = null;

        if (fileName == null)
        {
            LoggingManager.Instance.debugLog("ReturnTextureFromDisk, Filename was null");
            return null;
        }

        if (System.IO.File.Exists(DataStorage.Instance._persistantImageFilePath + "/" + fileName))
        {
            myTextByte = System.IO.File.ReadAllBytes(DataStorage.Instance._persistantImageFilePath + "/" + fileName);
        }

        if (myTextByte != null)
        {
            // This path decodes into RGB24, unlike the RGBA32 used by the coroutine paths.
            Texture2D myText = new Texture2D(0, 0, TextureFormat.RGB24, false);

            myText.LoadImage(myTextByte);

            myText = CheckForValidImage(myText, fileName);
            return myText;
        }
        else
        {
            myTextByte = DataStorage.Instance.LoadImage(fileName);

            if (myTextByte == null || myTextByte.Length <= 10)
            {
                DataStorage.Instance.DeleteSavedImage(fileName);
                myTextByte = null;
            }

            // Bytes from this fallback are decoded without CheckForValidImage, so an 8x8 result is
            // returned as is.
            if (myTextByte != null)
            {
                Texture2D myText = new Texture2D(0, 0, TextureFormat.RGB24, false);
                myText.LoadImage(myTextByte);

                return myText;
            }

            return null;
        }

    }

    /// <summary>
    /// Either starts the entry's download, queues it, or adds its first callback to the entry
    /// already queued for the same URL. Which of the three happens depends on _runningCount and on
    /// whether the URL is already in _toDownload.
    /// </summary>
    private void GetImageFromOnline(ImageToDownload imageToDownload, bool includeSprite = false)
    {

        // Without a base URL nothing is queued or started, and the entry's callbacks are dropped.
        if (APIManager.Instance.ImageURL == string.Empty)
            return;

        // Starting only when the count is zero or below keeps one request in flight. Everything
        // else waits in _toDownload until ImageFinishedDownload starts it.
        if (_runningCount <= 0)
        {
            imageToDownload.IsDownloading = true;
            // The argument is overwritten so the entry's own IncludeSprite always decides the
            // output.
            includeSprite = imageToDownload.IncludeSprite;
            LoggingManager.Instance.LogEvent("Starting image download");
            _runningCount++;


            _monoBehavior.StartCoroutineAsync(WaitForRequest(false, imageToDownload, includeSprite));

            // The entry is added after the coroutine starts. The check avoids a duplicate-key
            // exception when a retried entry comes back.
            if (_toDownload.ContainsKey(imageToDownload.URL) == false)
            {
                _toDownload.Add(imageToDownload.URL, imageToDownload);
            }
        }
        else if (_toDownload.ContainsKey(imageToDownload.URL) == false)
        {
            // Queued entries keep IsDownloading false, which is how ImageFinishedDownload finds
            // them later.
            _toDownload.Add(imageToDownload.URL, imageToDownload);
        }
        //Add additional requestes for image
        else if (_toDownload.ContainsKey(imageToDownload.URL) == true)
        {
            var callbacksList = _toDownload[imageToDownload.URL].ReturnFunctions;
            try
            {
                // Only the first callback of the incoming entry is carried over. First throws on
                // an empty list, which is caught and logged so the existing entry is left
                // unchanged.
                var returnFunction = imageToDownload.ReturnFunctions.First();

                callbacksList.Add(returnFunction);
            }
            catch (System.InvalidOperationException e)
            {
                LoggingManager.Instance.debugLog("ImageManager had problems adding a callback to the image" + imageToDownload.URL + " " + e.Message);
            }
        }
    }

    /// <summary>
    /// Slices the rectangle out of the texture with SpriteSlicer. The float overload below does the
    /// same for fractional coordinates.
    /// </summary>
    public Sprite CreateSpriteFromTexture(Texture2D texture, int left, int top, int width, int height)
    {
        Rect spriteRect = new Rect(left, top, width, height);
        return SpriteSlicer.sliceTexture(texture, spriteRect);
    }

    public Sprite CreateSpriteFromTexture(Texture2D texture, float left, float top, float width, float height)
    {
        Rect spriteRect = new Rect(left, top, width, height);
        return SpriteSlicer.sliceTexture(texture, spriteRect);
    }

    /// <summary>
    /// Checks for and downloads the image from the web page. Then gives correct response back based upon the includeSprite flag
    /// </summary>
    private IEnumerator WaitForRequest(bool isCacheImage, ImageToDownload imageToDownload, bool includeSprite = false)
    {
        // ThreadNinja's JumpToUnity moves the coroutine onto Unity's main thread, where the
        // request is built and sent.
        yield return Ninja.JumpToUnity;

        byte[] bytes = new byte[0];

        HTTP.Request r = APIManager.Instance.GetImageRequest(APIManager.Instance.ImageURL + imageToDownload.URL);

        // An 8-second timeout on the request. The stall watchdog below separately limits how long
        // a slow body can run.
        r.timeout = 8f;

        // The entry's flag overrides the parameter, the same rule GetImageFromOnline applies.
        includeSprite = imageToDownload.IncludeSprite;
        // A known bad URL still goes through ImageFinishedDownload, so its slot is released and
        // the queue moves on, but no callback fires.
        if (BadURLS.Contains(imageToDownload.URL))
        {
            yield return new WaitForSeconds(0.1f);
            ImageFinishedDownload(imageToDownload);
            yield break;
        }

        yield return r.Send();

        // A missing response or any status of 400 or above counts as a failed attempt and goes to
        // the retry logic.
        if (r.response == null || r.response.status > 399)
        {
            TryRetryImageDownload(imageToDownload);
            yield break;
        }

        // JumpBack returns to a background thread, so the one-second polling wait below does not
        // run on the main thread.
        yield return Ninja.JumpBack;


        var lastProgress = r.response.progress;
        var lastProgressChange = System.DateTime.UtcNow;

        while (r.response.progress < 1)
        {
            yield return new WaitForSeconds(1);

            if (r.response.progress > lastProgress)
            {
                // made_progress!
                lastProgressChange = System.DateTime.UtcNow;
                lastProgress = r.response.progress;
            }

            // Stall watchdog. If progress last changed at 0 seconds, the check at 10 seconds is
            // not yet strictly past the limit, and the check at 11 seconds aborts. Clearing Bytes
            // then sends the attempt to the retry path.
            if (lastProgressChange.AddSeconds(10) < System.DateTime.UtcNow)
            {
                // no progress was made in the last 10 seconds, abort!
                // manually abort by setting isDone to true and clearing the bytes
                r.isDone = true;
                r.response.Bytes = null;
                break;
            }
        }



        // Decoding textures and saving need the main thread, so the coroutine switches back before
        // touching the bytes.
        yield return Ninja.JumpToUnity;
        bytes = r.response.Bytes;

        // A body whose length does not match its Content-Length header is treated like a failed
        // download and retried.
        if (bytes == null || !IsValidImage(r.response))
        {
            //try to redownload
            TryRetryImageDownload(imageToDownload);
            yield break;
        }

        // The file is saved before decoding, so a payload that decodes badly is still written to
        // disk. CheckForValidImage handles that on a later disk load.
        if (imageToDownload.SaveImage)
        {
            SaveImage(isCacheImage, bytes, imageToDownload.FileName);
        }

        // Fills Sprite and/or texture on the same entry. ImageFinishedDownload reads them from it
        // to decide whether to fire callbacks.
        imageToDownload = GetSpriteOrTexture(imageToDownload, includeSprite, bytes);

        ImageFinishedDownload(imageToDownload);
    }

    /// <summary>
    /// Decodes the downloaded bytes onto the entry. It builds a sprite when includeSprite is set,
    /// keeping the texture only if ReturnTexure is set, and otherwise builds a texture alone.
    /// </summary>
    private ImageToDownload GetSpriteOrTexture(ImageToDownload imageToDownload, bool includeSprite, byte[] bytes)
    {
        if (includeSprite)
        {
            Texture2D spriteTexture = new Texture2D(0, 0, TextureFormat.RGBA32, false);

            spriteTexture.LoadImage(bytes);

            if (imageToDownload.ReturnTexure)
            {
                imageToDownload.texture = spriteTexture;
            }

            // The sprite covers the whole texture, with its pivot at the bottom-left corner (0,0).
            Sprite tSprite = Sprite.Create(spriteTexture, new Rect(0f, 0f, spriteTexture.width, spriteTexture.height), new Vector2(0f, 0f));

            imageToDownload.Sprite = tSprite;
        }
        else if (bytes.Length > 2)
        {
            // The texture-only branch requires more than 2 bytes. With 2 bytes or fewer, nothing
            // is set and ImageFinishedDownload skips the callbacks.
            Texture2D spriteTexture = new Texture2D(0, 0, TextureFormat.RGBA32, false);

            spriteTexture.LoadImage(bytes);

            // Forced true so the texture counts as the result even when the caller did not ask for
            // one.
            imageToDownload.ReturnTexure = true;
            imageToDownload.texture = spriteTexture;
        }

        return imageToDownload;
    }

    /// <summary>
    /// Writes downloaded bytes to disk. Normal images are stored by DataStorage under only the last
    /// path segment of the file name.
    /// </summary>
    private void SaveImage(bool isCacheImage, byte[] bytes, string filename)
    {
        if (isCacheImage)
        {
            DataStorage.Instance.CacheImage(bytes, null);
        }
        else
        {
            var splitWord = "/";

            string[] split = filename.Split(splitWord.ToCharArray());

            // Splitting on "/" and taking the last element keeps only the name, so "a/b/c.png" is
            // saved as "c.png". A name with no slash is kept whole.
            string parsedFilename = split.Last();
           
            // An empty payload is logged as an error and not saved. The completion event below is
            // logged either way.
            if (bytes.Length > 0)
            {
                DataStorage.Instance.SaveImage(bytes, parsedFilename);
            }
            else
            {
                LoggingManager.Instance.logError("Corrupted file or Wrong URL. 0 bytes. In WaitForRequest() in ImageManager.");
            }

            LoggingManager.Instance.LogEvent("Finished save of the image.");
        }
    }

    /// <summary>
    /// Decides between another attempt and giving up. After more than 2 retries the URL is marked
    /// bad and finished. Otherwise it leaves the queue and WaitForRetry tries again after a delay.
    /// </summary>
    private void TryRetryImageDownload(ImageToDownload imageToDownload)
    {

        // Traced from Retries 0: attempts run at 0, 1, 2 and 3, and the failure at Retries 3 is
        // the first to exceed 2. So a URL gets four attempts in total before it is marked bad.
        if (imageToDownload.Retries > 2)
        {
            BadURLS.Add(imageToDownload.URL);
            ImageFinishedDownload(imageToDownload);
            return;
        }

        // Removal lets GetImageFromOnline add the entry again on the retry. _runningCount is not
        // released here, so other downloads stay blocked during the wait.
        _toDownload.Remove(imageToDownload.URL);
        _monoBehavior.StartCoroutine(WaitForRetry(imageToDownload));
    }

    /// <summary>
    /// Refreshes the saved list, deletes each file DataStorage marks as purgeable under
    /// FilePath.Image, then reloads the list so _listOfSavedImages matches the disk again.
    /// </summary>
    public void CleanupImages()
    {
        LoggingManager.Instance.LogEvent("Beginning the cleanup of image files.");

        _listOfSavedImages = DataStorage.Instance.GetListOfSavedImages();

        foreach (string s in _listOfSavedImages)
        {
            if (DataStorage.Instance.CanFileBePurged(s, FilePath.Image) == true)
            {
                DataStorage.Instance.DeleteSavedImage(s);
            }
        }

        _listOfSavedImages = DataStorage.Instance.GetListOfSavedImages();

        LoggingManager.Instance.LogEvent("Finished cleanup of images.");
    }

    /// <summary>
    /// Deletes every saved image, then reloads the list. Its result reflects whatever DataStorage
    /// still reports afterwards.
    /// </summary>
    public void DeleteAllImages()
    {
        _listOfSavedImages = DataStorage.Instance.GetListOfSavedImages();

        foreach (string s in _listOfSavedImages)
        {
            DataStorage.Instance.DeleteSavedImage(s);
        }

        _listOfSavedImages = DataStorage.Instance.GetListOfSavedImages();
    }

    /// <summary>
    /// Checks the body against the Content-Length header. A missing header counts as valid, because
    /// there is nothing to compare against.
    /// </summary>
    bool IsValidImage(HTTP.Response response)
    {
        var contentLength = response.headers.Get("Content-Length");

        if (string.IsNullOrEmpty(contentLength))
        {
            return true;
        }

        // For example, a header of 5000 with 4990 bytes received returns false, which makes
        // WaitForRequest retry.
        if (response.Bytes.Length != int.Parse(response.headers.Get("Content-Length")))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Backoff before another attempt. The delay is 1 second in general and 3 seconds when Retries
    /// is 2, which is the last attempt allowed. The slot is released only after that delay.
    /// </summary>
    private IEnumerator WaitForRetry(ImageToDownload imageToDownload)
    {
        if (imageToDownload.Retries != 2)
        {
            yield return new WaitForSeconds(1f);
        }
        else
        {
            yield return new WaitForSeconds(3f);
        }

        // Releasing the slot just before GetImageFromOnline lets that call see a count of zero and
        // start this entry at once, unless another download began meanwhile.
        _runningCount--;
        imageToDownload.Retries++;
        GetImageFromOnline(imageToDownload);
    }

    /// <summary>
    /// Screens decoded textures. An 8x8 texture is treated as a failed load: a background image is
    /// removed and fetched again, and any other image is replaced by the default texture.
    /// </summary>
    private Texture2D CheckForValidImage(Texture2D texture, string filename)
    {
        if (texture.width == 8 && texture.height == 8)
        {
            //remove image if not a background
            if (filename.Contains("background_") == false)
            {
                DataStorage.Instance.DeleteSavedImage(filename);
                // The bad file is deleted and the caller receives the default sprite's texture
                // instead.
                return Instance.DefaultSprite.texture;
            }

            //remove image from saved images and download it again
            else if (filename.Contains("background_") == true)
            {
                DataStorage.Instance.DeleteSavedImage(filename);
                _listOfSavedImages.Remove(filename);

                // The file is deleted, dropped from the saved list so PreloadImage does not report
                // it as present, and queued for download under "scenes/" plus the file name. The
                // caller gets null for now.
                PreloadImage("scenes/" + filename, filename);
                return null;
            }
        }
        return texture;
    }


}
