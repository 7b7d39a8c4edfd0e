// 替身：Photon PUN，默认离线；由宿主设置房间与房主状态。
namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        /// <summary>
        /// Settable here; PUN exposes both as read-only state of the connection.
        /// </summary>
        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; }
    }
}
