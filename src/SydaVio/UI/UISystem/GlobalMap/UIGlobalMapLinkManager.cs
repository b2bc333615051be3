/*
 * Keeps the list of links drawn between map points on the global map and answers graph questions
 * over it. AddLink creates a UIGlobalMapLink under this control's RectTransform and records it
 * with its two endpoints. The toggle methods then set each link's visibility from its endpoints'
 * isAvailable and isHidden flags. GetPath floods out from the start point, writing hop counts into
 * each point's userData, and BuildPath walks back from the target through ever smaller counts.
 * userData is therefore shared scratch state, and GetPath resets it before each search.
 */
using UnityEngine;
using System.Collections.Generic;
using SydaVio.UI.UISystem.Base;

namespace SydaVio.UI.UISystem.GlobalMap
{
    public class
        UIGlobalMapLinkManager : UIControl {

        /// <summary>
        /// Pairs a link object with its two endpoints; endpoint order carries no meaning, since
        /// every lookup checks both ends.
        /// </summary>
        public struct
            sLinkData {
            public UIMapPoint p1;
            public UIMapPoint p2;
            public UIGlobalMapLink link;

            public
                sLinkData(UIMapPoint p1, UIMapPoint p2, UIGlobalMapLink link) {
                this.p1 = p1;
                this.p2 = p2;
                this.link = link;
            }
            /// <summary>
            /// True when both points are endpoints of this link, in either order; passing the same
            /// point twice gives true for any link touching it.
            /// </summary>
            public bool
                IsLinkOf(UIMapPoint p1, UIMapPoint p2) {
                return IsLinkOf(p1) && IsLinkOf(p2);
            }
            public bool
                IsLinkOf(UIMapPoint p) {
                return this.p1 == p || this.p2 == p;
            }
            /// <summary>
            /// Returns the other endpoint; a point that is not on this link gets p1 back.
            /// </summary>
            public UIMapPoint
                GetOpposition(UIMapPoint p) {
                return this.p1 == p ? this.p2 : this.p1;
            }
        }

        private List<sLinkData>
            linkDatas = new List<sLinkData>();
        private RectTransform
            rectTransform;

        public override void Awake() {
            base.Awake();

            rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Pairs already linked in either direction are skipped, so adding B-A after A-B creates no
        /// second line.
        /// </summary>
        public void
            AddLink(UIMapPoint p1, UIMapPoint p2) {
            if (IsHaveLink(p1, p2))
                return;
            UIGlobalMapLink link = UIGlobalMapLink.Create(rectTransform, p1, p2);
            linkDatas.Add(new sLinkData(p1, p2, link));
        }

        public bool
            IsHaveLink(UIMapPoint p1, UIMapPoint p2) {
            foreach (sLinkData sData in linkDatas) {
                if (sData.IsLinkOf(p1, p2))
                    return true;
            }
            return false;
        }

        public void
            UpdateLinks() {
            UIGlobalMapController controller = GetControl<UIGlobalMapController>();
            foreach (sLinkData sData in linkDatas) {
                sData.link.UpdateLine();
            }
        }

        public void
            ToggleLines(bool flag) {
            foreach (sLinkData sData in linkDatas) {
                // A link counts as hidden when either endpoint is both unavailable and hidden.
                bool isHidden = (!sData.p1.isAvailable && sData.p1.isHidden) || (!sData.p2.isAvailable && sData.p2.isHidden);
                sData.link.ToggleActive(false, isHidden);
            }
        }

        public void
            ToggleAround(UIMapPoint p) {
            foreach (sLinkData sData in linkDatas) {
                if (!sData.IsLinkOf(p))
                    continue;
                bool isHidden = (!sData.p1.isAvailable && sData.p1.isHidden) || (!sData.p2.isAvailable && sData.p2.isHidden);
                // Only links touching the given point change: those with no hidden endpoint are
                // activated, the rest are passed the hidden flag.
                if (isHidden)
                    sData.link.ToggleActive(false, isHidden);
                else
                    sData.link.ToggleActive(true,false);
            }
        }

        public void
            TogglePath(UIMapPoint from, UIMapPoint to) {
            List<sLinkData> path = GetPath(from, to);
            foreach (sLinkData sData in path) {
                sData.link.ToggleActive(true, false);
            }
        }

        public int
            GetPrice(UIMapPoint from, UIMapPoint to) {
            return Main.Profile.WorldDefinitionManager.GetWorldPrice(to.uuid);
        }

        /// <summary>
        /// Returns the links ordered from the target back to the start; the list is empty when the
        /// target is unreachable or is the start itself.
        /// </summary>
        public List<sLinkData>
            GetPath(UIMapPoint from, UIMapPoint to) {
            List<sLinkData> result = new List<sLinkData>();
            UIGlobalMapController controller = GetControl<UIGlobalMapController>();
            // Every mark is cleared to -1 (not reached) so values from an earlier search don't
            // leak into this one.
            foreach (UIMapPoint point in controller.worldPoints) {
                point.userData = -1;
            }
            FillAround(from,0);
            if (to.userData > -1)
                BuildPath(to, result);
            return result;
        }

        /// <summary>
        /// Writes the smallest known hop count from the start into each reachable point, revisiting
        /// a point only when a shorter route turns up. Example: with links A-B, B-C and A-C listed
        /// in that order, starting at A first gives C the value 2 through B, then corrects it to 1
        /// through A-C.
        /// </summary>
        public void
            FillAround(UIMapPoint p, int weight) {
            if (p.userData < 0 || p.userData > weight) {
                p.userData = weight;
                foreach (sLinkData sData in linkDatas) {
                    if (sData.IsLinkOf(p))
                        FillAround(sData.GetOpposition(p), weight + 1);
                }
            }
        }

        /// <summary>
        /// Relies on the marks left by FillAround: it steps from p to the linked neighbour with the
        /// smallest mark, adds that link and recurses until the start, marked 0. Example: a chain A
        /// 0, B 1, C 2 gives, from C, link B-C then A-B. Ties go to the link listed first.
        /// </summary>
        public void BuildPath(UIMapPoint p, List<sLinkData> result)
        {
            if (p.userData == 0)
                return;
            UIMapPoint point = null;
            sLinkData sData = default(sLinkData);
            foreach (sLinkData sData1 in linkDatas) {
                if (sData1.IsLinkOf(p)) {
                    UIMapPoint oppos = sData1.GetOpposition(p);
                    if (point == null) {
                        point = oppos;
                        sData = sData1;
                    }
                    else
                    {
                        if (oppos.userData < point.userData) {
                            point = oppos;
                            sData = sData1;
                        }
                    }
                }
            }
            if (point != null) {
                result.Add(sData);
                BuildPath(point, result);
            }
        }

        /// <summary>
        /// Only opposite ends that are available are returned; unavailable neighbours are left out
        /// even if linked.
        /// </summary>
        internal List<UIMapPoint>
            GetNeighbours(UIMapPoint p) {
            List<UIMapPoint> result = new List<UIMapPoint>();
            foreach (sLinkData sData in linkDatas) {
                if (sData.IsLinkOf(p) && sData.GetOpposition(p).isAvailable) {
                    result.Add(sData.GetOpposition(p));
                }
            }
            return result;
        }

        /// <summary>
        /// Each time the control is shown every link's UpdateLine runs; hiding does nothing extra
        /// here.
        /// </summary>
        public override void
            SetActive(bool flag) {
            base.SetActive(flag);
            if (flag) {
                UpdateLinks();
            }
        }
    }

}
