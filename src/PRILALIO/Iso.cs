/*
 * Converts two-letter ISO 639-1 language codes into a Language enum and returns Undefined for any
 * input that does not match a member.
 */
using System;
using System.Net.Http;
using System.IO.Compression;
using TinyJson;
using System.Collections.Concurrent;

namespace PRILALIO
{
    public static class ISO
    {
        public enum Language
        {
            /// <summary>
            /// Codes that are C# keywords (as, is, or) carry an @ prefix so they can be enum
            /// members. The prefix is not part of the name, so parsing "is" still finds the member.
            /// </summary>
            aa, ab, ae, af, ak, am, an, ar, @as, av, ay, az, ba, be, bg, bh, bi, bm, bn, bo, br, bs, ca, ce, ch, co, cr, cs, cu, cv, cy,
            da, de, dv, dz, ee, el, en, eo, es, et, eu, fa, ff, fi, fj, fo, fr, fy, ga, gd, gl, gn, gu, gv, ha, he, hi, ho, hr, ht, hu,
            hy, hz, ia, id, ie, ig, ii, ik, io, @is, it, iu, ja, jv, ka, kg, ki, kj, kk, kl, km, kn, ko, kr, ks, ku, kv, kw, ky, la, lb, lg,
            li, ln, lo, lt, lu, lv, mg, mh, mi, mk, ml, mn, mr, ms, mt, my, na, nb, nd, ne, ng, nl, nn, no, nr, nv, ny, oc, oj, om, @or, os,
            pa, pi, pl, ps, pt, qu, rm, rn, ro, ru, rw, sa, sc, sd, se, sg, si, sk, sl, sm, sn, so, sq, sr, ss, st, su, sv, sw, ta, te, tg, th,
            ti, tk, tl, tn, to, tr, ts, tt, tw, ty, ug, uk, ur, uz, ve, vi, vo, wa, wo, xh, yi, yo, za, zh, zu, Undefined
        }

        public static Language GetLanguage(string iso6391code)
        {
            Language result;
            // Enum.TryParse is case-sensitive here and also accepts numeric strings, so "EN" gives
            // Undefined while "0" gives aa.
            return Enum.TryParse(iso6391code, out result) ? result : Language.Undefined;
        }
    }
}
