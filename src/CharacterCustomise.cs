namespace com.lordelix.TIAD {
    using UnityEngine;

    /// <summary>
    /// A player's look, as indices into the colour and hat tables. Changes are requested with the
    /// Cmd* methods and applied on every client by RPC (buffered, so late joiners get them).
    /// </summary>
    public class CharacterCustomise : Photon.PunBehaviour {
        enum Part {
            Body,
            HatColour,
            HatDetailColour,
            HatType,
            Leg,
            Skin
        }

        public int BodyColor { get; private set; }
        public int HatColor { get; private set; }
        public int HatDetailColor { get; private set; }
        public int HatType { get; private set; }
        public int LegColor { get; private set; }
        public int SkinColor { get; private set; }

        /// <summary>
        /// The saved local profile this player uses, -1 for none (online players).
        /// </summary>
        public int LocalPlayerProfileIndex { get; set; } = -1;

        public void CmdRequestBodyValueChange(int value) {
            RequestChange(Part.Body, value);
        }

        public void CmdRequestHatColourChange(int value) {
            RequestChange(Part.HatColour, value);
        }

        public void CmdRequestHatDetailColourChange(int value) {
            RequestChange(Part.HatDetailColour, value);
        }

        public void CmdRequestHatTypeChange(int value) {
            RequestChange(Part.HatType, value);
        }

        public void CmdRequestLegValueChange(int value) {
            RequestChange(Part.Leg, value);
        }

        public void CmdRequestSkinValueChange(int value) {
            RequestChange(Part.Skin, value);
        }

        void RequestChange(Part part, int value) {
            photonView.RPC("RpcSetCustomisation", PhotonTargets.AllBuffered, (int) part, value);
        }

        [PunRPC]
        void RpcSetCustomisation(int part, int value) {
            switch ((Part) part) {
                case Part.Body: BodyColor = value; break;
                case Part.HatColour: HatColor = value; break;
                case Part.HatDetailColour: HatDetailColor = value; break;
                case Part.HatType: HatType = value; break;
                case Part.Leg: LegColor = value; break;
                case Part.Skin: SkinColor = value; break;
            }
        }
    }
}
