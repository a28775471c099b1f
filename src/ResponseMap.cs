/*
 * Maps file extensions to the Content-Type, send method and content category used when answering a
 * request for that file. ResponseMap fills itself with a fixed table in its constructor, and its
 * two lookups scan that table in order and return the first entry whose extension matches exactly.
 * A path or extension with no entry gets a newly built fallback item describing binary
 * application/octet-stream content, so the lookups never return null. Each extension occurs once
 * in the table, so entry order decides nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace selreZa.fiddler.SCORMTestSuite
{
    /// <summary>
    /// How content is delivered: UTF8 text, raw Binary bytes, or Application, which the table gives
    /// only to .crs and .dat.
    /// </summary>
    public enum ResponseContentType
    {
        UTF8,
        Binary,
        Application,
        None
    }

    /// <summary>
    /// Broad kind of content; html, js, image, video and others group several extensions, while app
    /// and dataPost each belong to a single extension.
    /// </summary>
    public enum ResponseContentCat
    {
        html,
        css,
        xml,
        js,
        flash,
        image,
        audio,
        video,
        app,
        dataPost,
        other
    }


    /// <summary>
    /// One table row. method has no initializer, so an item built without setting it gets UTF8, the
    /// enum's first value; the fallback items set Binary explicitly.
    /// </summary>
    public class ResponseMapItem
    {
        /// <summary>
        /// Stored lowercase with its leading dot, the form the lookups compare against.
        /// </summary>
        public string extension = "";
        public string contentType = "";
        public ResponseContentType method;
        public ResponseContentCat category = ResponseContentCat.other;
    }


    /// <summary>
    /// Each constructor call builds the table anew; as a List, entries can still be added or
    /// removed afterwards.
    /// </summary>
    public class ResponseMap : List<ResponseMapItem>
    {
        public ResponseMap()
        {
            #region text based content
            // .htm and .html share text/html and the html category.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".htm",
                    contentType = "text/html",
                    category = ResponseContentCat.html,
                    method = ResponseContentType.UTF8
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".html",
                    contentType = "text/html",
                    category = ResponseContentCat.html,
                    method = ResponseContentType.UTF8
                }
            );
            // Plain text is sent as UTF8 but filed under the other category rather than html.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".txt",
                    contentType = "text/plain",
                    category = ResponseContentCat.other,
                    method = ResponseContentType.UTF8
                }
            );
            // .js and .json both fall in the js category but send different Content-Type values.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".js",
                    contentType = "application/javascript",
                    method = ResponseContentType.UTF8,
                    category = ResponseContentCat.js
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".json",
                    contentType = "application/json",
                    method = ResponseContentType.UTF8,
                    category = ResponseContentCat.js
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".css",
                    contentType = "text/css",
                    category = ResponseContentCat.css,
                    method = ResponseContentType.UTF8
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".xml",
                    contentType = "text/xml",
                    category = ResponseContentCat.xml,
                    method = ResponseContentType.UTF8
                }
            );
            // .ico, .png, .jpg and .gif are sent as raw bytes in the image category.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".ico",
                    contentType = "image/x-icon",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.image
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".png",
                    contentType = "image/png",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.image
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".jpg",
                    contentType = "image/jpeg",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.image
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".gif",
                    contentType = "image/gif",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.image
                }
            );
            // .crs and .dat are sent as text/html but use the Application method, and their app
            // and dataPost categories tell them apart.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".crs",
                    contentType = "text/html",
                    method = ResponseContentType.Application,
                    category = ResponseContentCat.app
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".dat",
                    contentType = "text/html",
                    method = ResponseContentType.Application,
                    category = ResponseContentCat.dataPost
                }
            );
            #endregion

            #region binary based content
            // Entries from here on are mostly Binary; .map and .svg below are still UTF8.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".swf",
                    contentType = "application/x-shockwave-flash",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.flash
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".flv",
                    contentType = "video/x-flv",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.video
                }
            );
            // .mp4 and .m4v share the video/mp4 Content-Type.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".mp4",
                    contentType = "video/mp4",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.video
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".m4v",
                    contentType = "video/mp4",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.video
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".mov",
                    contentType = "video/quicktime",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.video
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".avi",
                    contentType = "video/x-msvideo",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.video
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".wmv",
                    contentType = "video/x-ms-wmv",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.video
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".ogv",
                    contentType = "video/ogg",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.video
                }
            );
            // .ogg is filed as audio while .ogv above is filed as video.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".ogg",
                    contentType = "audio/ogg",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.audio
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".mp3",
                    contentType = "audio/mpeg3",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.audio
                }
            );
            // PDF documents are sent as raw bytes under the other category.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".pdf",
                    contentType = "application/pdf",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.other
                }
            );
            // Source maps are JSON text, sent UTF8 as application/json but, unlike .json, under
            // the other category.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".map",
                    contentType = "application/json",
                    method = ResponseContentType.UTF8,
                    category = ResponseContentCat.other
                }
            );
            // .ttf gets the same generic octet-stream type as the fallback, but as a listed entry.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".ttf",
                    contentType = "application/octet-stream",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.other
                }
            );
            this.Add(
                new ResponseMapItem
                {
                    extension = ".woff",
                    contentType = "application/font-woff",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.other
                }
            );
            // .woff2 reuses the font-woff type of .woff.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".woff2",
                    contentType = "application/font-woff",
                    method = ResponseContentType.Binary,
                    category = ResponseContentCat.other
                }
            );
            // SVG is XML text, so it is sent as UTF8 despite its image category.
            this.Add(
                new ResponseMapItem
                {
                    extension = ".svg",
                    contentType = "image/svg+xml",
                    method = ResponseContentType.UTF8,
                    category = ResponseContentCat.image
                }
            );
            #endregion
        }


        /// Find the matching response map entry for the file extension and return the definition
        public ResponseMapItem GetResponseforFile(string path)
        {
            // The query string is cut off only when "?" comes after the first character. Example:
            // "/c/Index.HTML?v=2" becomes "/c/Index.HTML", whose extension ".HTML" lowers to
            // ".html" and matches text/html.
            if (path.IndexOf("?") > 0)
                path = path.Substring(0, path.IndexOf("?"));
            // Path.GetExtension returns an empty string for a path with no dot, which matches no
            // table entry and leads to the fallback.
            string ext = Path.GetExtension(path).ToLower();

            // Linear scan; with no duplicate extensions the first match is the only match.
            foreach (ResponseMapItem response in this)
                if (response.extension == ext)
                    return response;
            // Fallback for unlisted extensions such as ".jpeg" or "": binary octet-stream with an
            // empty extension, built new on each call, so changing it alters nothing in the table.
            return new ResponseMapItem
            {
                method = ResponseContentType.Binary,
                contentType = "application/octet-stream",
                category = ResponseContentCat.other
            };
        }

        /// Find the matching response map entry for the extension type and return the definition
        public ResponseMapItem GetResponseforExtension(string ext)
        {
            // No lowercasing or query stripping here: ext must already be in the table's form, so
            // ".PNG" or "png" misses and falls back to octet-stream.
            foreach (ResponseMapItem response in this)
                if (response.extension == ext)
                    return response;
            return new ResponseMapItem
            {
                method = ResponseContentType.Binary,
                contentType = "application/octet-stream",
                category = ResponseContentCat.other
            };
        }

    }
}
