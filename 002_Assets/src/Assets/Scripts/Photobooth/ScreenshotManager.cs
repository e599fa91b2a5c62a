/*
 * Encodes a texture as JPEG and writes it to Application.persistentDataPath as fileName plus
 * ".jpg", then passes a Result to the callback. The work is synchronous: the file is written and
 * the callback has run before SaveImageAsync returns.
 */
using System;
using System.IO;
using UnityEngine;

// Saves the painting room's captures to the player's folder and calls back with the outcome.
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

    public void SaveImageAsync(Texture2D texture, string fileName, ImageType imageType, Action<Result> callback)
    {
        Result result;
        // An UnauthorizedAccessException gives PermissionRequired, and any other exception, such
        // as one from a null texture, gives Error; both keep the exception.
        try
        {
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, fileName + ".jpg"), texture.EncodeToJPG());
            result = new Result(Status.Success);
        }
        catch (UnauthorizedAccessException e)
        {
            result = new Result(Status.PermissionRequired, e);
        }
        catch (Exception e)
        {
            result = new Result(Status.Error, e);
        }

        // With a null callback the result, errors included, is dropped.
        if (callback != null)
        {
            callback(result);
        }
    }
}
