/*
 * Downloads a URL into a file or stream. With no progress receiver it does a plain copy; with one
 * it runs a read loop that reports the bytes written. The path overload creates the parent
 * directory and the file, then hands the stream to the stream overload.
 */
using FishSyncClient.Progress;

namespace BelroNia.Internals;

internal static class HttpClientDownloadHelper
{
    private const int DefaultDownloadBufferLength = 65536;

    public static async Task DownloadFileAsync(
        HttpClient httpClient,
        Uri url,
        long size,
        string path,
        IProgress<ByteProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        using var destination = File.Create(path);

        await DownloadFileAsync(httpClient, url, size, destination, progress, cancellationToken).ConfigureAwait(false);
    }

    public static async Task DownloadFileAsync(
        HttpClient httpClient,
        Uri url,
        long size,
        Stream destination,
        IProgress<ByteProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // ResponseHeadersRead lets the body be read as a stream instead of being buffered first.
        using var response = await httpClient.GetAsync(
            url,
            HttpCompletionOption.ResponseHeadersRead,
            cancellationToken);
        response.EnsureSuccessStatusCode();
        // The Content-Length header wins, and the caller's size is used only when the header is
        // absent.
        var contentLength = response.Content.Headers.ContentLength ?? size;

        await using var download = await response.Content.ReadAsStreamAsync();
        if (download.CanTimeout)
            download.ReadTimeout = 10000;

        if (progress == null)
        {
            await download.CopyToAsync(destination, cancellationToken);
            return;
        }

        // The buffer is at most 64 KiB: a 1000-byte body gets a 1000-byte buffer, while an unknown
        // (-1) or larger length gets 65536.
        var bufferSize = contentLength == -1 || contentLength > DefaultDownloadBufferLength
            ? DefaultDownloadBufferLength
            : contentLength;
        var copyBuffer = new byte[bufferSize];

        long totalRead = 0;

        while (true)
        {
            // ReadAsync below takes no token, so cancellation is checked once per chunk.
            cancellationToken.ThrowIfCancellationRequested();

            var bytesRead = await download.ReadAsync(copyBuffer, 0, copyBuffer.Length).ConfigureAwait(false);
            if (bytesRead == 0)
                break;

            await destination.WriteAsync(copyBuffer, 0, bytesRead).ConfigureAwait(false);
            totalRead += bytesRead;

            // The total never falls below the bytes read, so with an unknown length of -1 it
            // equals the bytes read.
            progress?.Report(new ByteProgress(Math.Max(contentLength, totalRead), totalRead));
        }
    }
}
