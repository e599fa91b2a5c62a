using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

// Saves the painting room's captures to the player's folder: encodes the texture, writes it without
// holding up the frame loop, then calls back on the main thread with the outcome.
public class ScreenshotManager : Singleton<ScreenshotManager>
{
    public enum ImageType
    {
        Manual
    }

    public enum Status
    {
        Unknown,
        Success,
        PermissionRequired,
        TimedOut,
        Error
    }

    public class Result
    {
        public Status Status { get; private set; }
        public Exception Exception { get; private set; }

        public Result(Status status, Exception exception = null)
        {
            Status = status;
            Exception = exception;
        }
    }

    // Seconds a write may take before it is reported as timed out.
    private float timeout = 10f;

    public void SaveImageAsync(Texture2D texture, string fileName, ImageType imageType, Action<Result> callback)
    {
        StartCoroutine(SaveImageCoroutine(texture, fileName, imageType, callback));
    }

    private IEnumerator SaveImageCoroutine(Texture2D texture, string fileName, ImageType imageType, Action<Result> callback)
    {
        Exception error;
        Task write = StartWrite(texture, fileName, imageType, out error);

        if (write != null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!write.IsCompleted && watch.Elapsed.TotalSeconds < timeout)
            {
                yield return null;
            }
        }

        Result result;
        if (write == null)
        {
            result = FromException(error);
        }
        else if (!write.IsCompleted)
        {
            result = new Result(Status.TimedOut);
        }
        else if (write.IsFaulted)
        {
            result = FromException(write.Exception.GetBaseException());
        }
        else if (write.IsCanceled)
        {
            result = new Result(Status.Unknown);
        }
        else
        {
            result = new Result(Status.Success);
        }

        if (callback != null)
        {
            callback(result);
        }
    }

    // Encodes on the main thread (the texture may be destroyed in the callback) and starts writing the file.
    private Task StartWrite(Texture2D texture, string fileName, ImageType imageType, out Exception error)
    {
        error = null;
        try
        {
            byte[] bytes;
            string extension;
            switch (imageType)
            {
                case ImageType.Manual:
                    bytes = texture.EncodeToJPG();
                    extension = ".jpg";
                    break;
                default:
                    bytes = texture.EncodeToPNG();
                    extension = ".png";
                    break;
            }

            string path = Path.Combine(Application.persistentDataPath, fileName);
            if (!Path.HasExtension(path))
            {
                path += extension;
            }

            return File.WriteAllBytesAsync(path, bytes);
        }
        catch (Exception e)
        {
            error = e;
            return null;
        }
    }

    private static Result FromException(Exception e)
    {
        if (e is UnauthorizedAccessException || e is System.Security.SecurityException)
        {
            return new Result(Status.PermissionRequired, e);
        }
        return new Result(Status.Error, e);
    }
}
