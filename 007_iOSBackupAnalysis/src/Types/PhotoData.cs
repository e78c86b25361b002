/*
 * Data shapes for photos and albums read from a backup. A PhotoInfo carries one item's paths,
 * sizes, kind and creation time. PhotoInfo and PhotoAlbum each list the other, so one item can sit
 * in several albums and one album can hold several items.
 */
using System.Collections.Generic;

namespace TS.Foundation.Data.Photo
{
    public enum PhotoAlbumType
    {
        CameraRoll,
        PhotoStream,
        RecentlyDeleted,
        Panorama,
        Favourite,
        Custom,
    }

    public enum PhotoSite
    {
        CameraRoll,
    }

    public enum UniformType
    {
        Image,
        Video,
        Heic,
        Gif,
        Png,
    }

    public class PhotoInfo
    {
        public ulong PhotoID { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
        public string LocalPath { get; set; }
        public string ThumbPath { get; set; }
        public ulong ImageSize { get; set; }
        public ulong DataSize { get; set; }
        public PhotoSite PhotoSite { get; set; }
        public PhotoAlbumType AlbumType { get; set; }
        /// <summary>Unix seconds.</summary>
        public long DateCreated { get; set; }
        public UniformType UniformType { get; set; }
        public double Duration { get; set; }
        /// <summary>
        /// The albums that hold this item; PhotoAlbum.Photos is the reverse link. Neither list is
        /// initialized here, so both start as null.
        /// </summary>
        public List<PhotoAlbum> Albums { get; set; }
    }

    public class PhotoAlbum
    {
        public ulong AlbumID { get; set; }
        public string AlbumName { get; set; }
        public string AlbumUUID { get; set; }
        public PhotoAlbumType AlbumType { get; set; }
        public List<PhotoInfo> Photos { get; set; }
    }
}
