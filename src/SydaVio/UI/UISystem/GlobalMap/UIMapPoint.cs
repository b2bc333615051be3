/*
 * A single world marker on the global map: it shows or hides its child graphics by type, scales
 * itself by a 0-to-1 size, fades by availability, and supplies positions for its header label and
 * for link line ends. The nine child RectTransforms found in Awake are stored in eElementType
 * order and indexed by casting that enum, so the two lists must match. SetType picks which
 * background pieces show and then re-applies the stored size, because a TRACKED point uses a fixed
 * larger scale. The link manager uses userData as scratch space for path searches.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.UI.UISystem.GlobalMap
{
    public class
        UIMapPoint : MonoBehaviour {
        /// <summary>
        /// Hop count from the start of the last path search in the link manager; -1 means not
        /// reached.
        /// </summary>
        internal int
            userData = -1;
        public const float
            c_min_scale = 0.6f;
        public const float
            c_max_scale = 1f;
        public const float
            c_rotate_speed_0 = 20f;
        public const float
            c_rotate_speed_1 = 30f;
        /// <summary>
        /// Availability drives the alpha in ToggleActive and, together with isHidden, whether links
        /// to this point are treated as hidden.
        /// </summary>
        public bool
            isAvailable = false;
        public bool
            isHidden = false;
        public Vector2[]
            c_header_positions = new Vector2[0];
        private UIMapPoint.eMapPointType
            pointType;
        private RectTransform
            rectTransform;
        private CanvasGroup
            canvasGroup;
        /// <summary>
        /// Last size passed to SetSize, kept so SetType can re-apply scaling after the type
        /// changes.
        /// </summary>
        private float
            size = 0f;
        private string
            name;
        private string
            description;
        private Transform
            warningLabel;
        private RectTransform[]
            pointElements;
        public string uuid;

        private enum eElementType {
            BACK_TRACKING_0,
            BACK_TRACKING_1,
            BACK_TRACKING_2,
            BACK_CIRCLE,
            BACK_SIMPLE_0,
            BACK_SIMPLE_1,
            BACK_CENTER,
            HEADER_NORMAL,
            HEADER_TRACKING
        }

        public enum eMapPointType {
            UNKNOWN,
            EMPTY,
            FILLED,
            TRACKED,
            AVAILABLE,
            HIDDEN
        }

        public void
            Awake() {
            rectTransform = GetComponent<RectTransform>();
            // Order here must follow eElementType, since elements are fetched by the enum's
            // integer value; the two header entries serve only as position markers.
            pointElements = new RectTransform[]{
                transform.FindChild("mq_background_0").GetComponent<RectTransform>(),
                transform.FindChild("mq_background_1").GetComponent<RectTransform>(),
                transform.FindChild("mq_background_2").GetComponent<RectTransform>(),
                transform.FindChild("mq_circle").GetComponent<RectTransform>(),
                transform.FindChild("simple_0").GetComponent<RectTransform>(),
                transform.FindChild("simple_1").GetComponent<RectTransform>(),
                transform.FindChild("center").GetComponent<RectTransform>(),
                transform.FindChild("header_position_normal").GetComponent<RectTransform>(),
                transform.FindChild("header_position_tracking").GetComponent<RectTransform>()
            };
            canvasGroup = base.GetComponent<CanvasGroup>();
            warningLabel = transform.FindChild("warning");
            // The warning child is optional; when present it starts hidden and SetType may show
            // it.
            if (warningLabel != null) {
                warningLabel.gameObject.SetActive(false);
            }
            SetupDefaults();
        }

        public void SetName(string name) {
            this.name = name;
        }

        public string GetName() {
            return name;
        }

        public void SetDescription(string description) {
            this.description = description;
        }

        public string GetDescription() {
            return description;
        }

        /// <summary>
        /// SetSize runs while pointType still holds its field default UNKNOWN, giving scale 0.6;
        /// SetType(TRACKED) then re-applies size and lifts the scale to 1.5.
        /// </summary>
        public void
            SetupDefaults() {
            ToggleActive(false);
            SetSize(0f);
            SetColor(Color.white);
            SetType(eMapPointType.TRACKED);
        }

        /// <summary>
        /// Alpha is 0.1 for an unavailable point whatever the flag, otherwise 1 when active and 0.5
        /// when not.
        /// </summary>
        public void
            ToggleActive(bool flag) {
            if (!isAvailable) {
                canvasGroup.alpha = 0.1f;
            }
            else {
                canvasGroup.alpha = (!flag) ? 0.5f : 1;
            }
        }

        /// <summary>
        /// Maps size linearly onto 0.6 to 1: size 0 gives 0.6, 0.5 gives 0.8, 1 gives 1. Size is
        /// not clamped, so 2 would give 1.4. A TRACKED point ignores size and uses 1.5.
        /// </summary>
        public void
            SetSize(float size) {
            float scale = c_min_scale + (c_max_scale - c_min_scale) * size;
            if (pointType == eMapPointType.TRACKED) {
                scale = c_max_scale * 1.5f;
            }
            rectTransform.localScale = Vector3.one * scale;
            this.size = size;
        }

        public void
            SetColor(Color c) {
            SetElementsColor(new eElementType[]{
                eElementType.BACK_CENTER,
                eElementType.BACK_CIRCLE
            }, c);
        }

        /// <summary>
        /// A reversed header is placed 20 world units to the left of the header anchor.
        /// </summary>
        public void
            AlignHeader(RectTransform headerRectTransform, bool isReversed = false) {
            Vector3 headerPosition = GetHeaderPosition(isReversed);
            if (isReversed) {
                headerRectTransform.position = headerPosition + Vector3.right * -20f;
            }
            else {
                headerRectTransform.position = headerPosition;
            }
        }

        public void
            SetType(eMapPointType type) {
            // For hidden points the warning label shows when the world is unlocked in the current
            // profile but not yet owned; uuid must parse as an int here or int.Parse throws.
            if(isHidden)
            {
                var userProfile = Profile.UserProfileManager.GetInstance().GetCurrentProfile();
                bool isLocked = false;
                if( userProfile.IsWorldUnlocked( int.Parse( uuid ) )
                   && !userProfile.GetWorldManager().HaveWorld(uuid)) {
                    isLocked = true;
                }
                if (warningLabel != null)
                {
                    warningLabel.gameObject.SetActive(isLocked);
                }
            }
            // Each case lists the elements to show and ToggleInvert hides every other one, so
            // HIDDEN, with an empty list, shows none.
            pointType = type;
            switch (type) {
                case eMapPointType.EMPTY:
                    ToggleInvert(new eElementType[]{
                        eElementType.BACK_SIMPLE_0,
                        eElementType.BACK_CENTER,
                    }, true);
                    break;
                case eMapPointType.FILLED:
                    ToggleInvert(new eElementType[]{
                        eElementType.BACK_SIMPLE_0,
                        eElementType.BACK_SIMPLE_1,
                        eElementType.BACK_CENTER
                    }, true);
                    break;
                case eMapPointType.TRACKED:
                    ToggleInvert(new eElementType[]{
                        eElementType.BACK_TRACKING_0,
                        eElementType.BACK_TRACKING_1,
                        eElementType.BACK_TRACKING_2,
                        eElementType.BACK_CENTER
                    }, true);
                    break;
                case eMapPointType.UNKNOWN:
                    ToggleInvert(new eElementType[]{
                        eElementType.BACK_SIMPLE_0,
                    }, true);
                    break;
                case eMapPointType.HIDDEN:
                    ToggleInvert(new eElementType[]{
                    }, true);
                    break;
                case eMapPointType.AVAILABLE:
                    ToggleInvert(new eElementType[]{
                        eElementType.BACK_SIMPLE_0,
                        eElementType.BACK_CENTER,
                    }, true);
                    break;
            }
            // Re-applied so the TRACKED scale takes effect, or is dropped, whenever the type
            // changes.
            SetSize(size);
        }

        public void
            Update() {
            // Elements 1 and 2 are mq_background_1 and mq_background_2; they spin at 20 and 30
            // degrees per second about the forward axis every frame, whatever their active state.
            pointElements[1].transform.Rotate(Vector3.forward,c_rotate_speed_0 * Time.deltaTime);
            pointElements[2].transform.Rotate(Vector3.forward, c_rotate_speed_1 * Time.deltaTime);
        }

        private void
            ToggleElement(eElementType eType, bool flag) {
            // Header entries are placement anchors and are never switched, so ToggleInvert can
            // walk the whole enum without hiding them.
            if (eType == eElementType.HEADER_NORMAL || eType == eElementType.HEADER_TRACKING)
                return;
            pointElements[(int) eType].gameObject.SetActive(flag);
        }

        private void
            ToggleElements(eElementType[] eTypes, bool flag) {
            foreach (eElementType eType in eTypes) {
                ToggleElement(eType, flag);
            }
        }

        private void
            SetElementsColor(eElementType[] eTypes, Color c) {
            foreach (eElementType eType in eTypes) {
                pointElements[(int) eType].GetComponent<Image>().color = c;
            }
        }

        /// <summary>
        /// Sets each element listed in eTypes to flag and every other element to the opposite; with
        /// flag true and an empty list, all graphic elements go off.
        /// </summary>
        private void
            ToggleInvert(eElementType[] eTypes, bool flag) {
            var
                values = Enum.GetValues(typeof (eElementType)).Cast<eElementType>();
            foreach (eElementType eType in values) {
                if (Array.IndexOf(eTypes, eType) > -1) {
                    ToggleElement(eType, flag);
                }
                else {
                    ToggleElement(eType, !flag);
                }
            }
        }

        /// <summary>
        /// TRACKED uses the tracking anchor; EMPTY, FILLED, UNKNOWN and AVAILABLE use the normal
        /// one; HIDDEN matches no case and yields Vector3.zero.
        /// </summary>
        private Vector3
            GetHeaderPosition(bool isReversed = false) {
            Vector3 pos = Vector3.zero;

            switch (pointType) {
                case eMapPointType.EMPTY:
                    pos = pointElements[(int) eElementType.HEADER_NORMAL].position;
                    break;
                case eMapPointType.FILLED:
                    pos = pointElements[(int) eElementType.HEADER_NORMAL].position;
                    break;
                case eMapPointType.TRACKED:
                    pos = pointElements[(int) eElementType.HEADER_TRACKING].position;
                    break;
                case eMapPointType.UNKNOWN:
                    pos = pointElements[(int) eElementType.HEADER_NORMAL].position;
                    break;
                case eMapPointType.AVAILABLE:
                    pos = pointElements[(int) eElementType.HEADER_NORMAL].position;
                    break;
            }

            return pos;
        }

        /// <summary>
        /// Returns the point on the line from this marker toward target at the same distance as the
        /// header anchor. Example: anchor 30 units from the centre and target straight to the right
        /// gives the point 30 units right of the centre. The z component is dropped.
        /// </summary>
        internal Vector2
            GetLineAnchor(Vector3 target) {
            Vector3 pos = GetHeaderPosition(false);
            float length = (pos - rectTransform.position).magnitude;
            Vector3 dir = (target - rectTransform.position).normalized;
            return (Vector2) (dir * length + rectTransform.position);
        }
    }
}
