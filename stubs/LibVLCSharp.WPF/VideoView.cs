// Stand-in for LibVLCSharp.WPF's VideoView (the package is not served here): a plain WPF control
// with the members the app uses; it shows no video.
