/*
 * Checks the iris finder and the masking directly on the drawn eye, without a camera. In these
 * tests findIris returns seven values: the pupil radius, x and y, the limbus radius, x and y, and
 * the score given by getScore. An all-zero array means nothing was found. getMaskBit gives one
 * entry per pixel, row by row, and fromfile2 cuts a 384 x 288 zone around the given centre.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace LanmeVio.Tests
{
    /// <summary>
    /// Iriss and ExtBitmap on the test eye: a pupil of radius 40 inside an iris of radius 120,
    /// centred at 320, 240.
    /// </summary>
    public class IrisImageTests
    {
        /// <summary>
        /// Set up as PelderioEconSystem sets it up, at fact 1.
        /// </summary>
        private static Iriss Finder()
        {
            // The radius bounds bracket the drawn circles, with the pupil's 40 inside 20..50 and
            // the iris's 120 inside 110..200.
            return new Iriss { fact = 1, PupilMinR = 20, PupilMaxR = 50, LimbusMinR = 110, LimbusMaxR = 200, minQuality = 20, maxQuality = 6000 };
        }

        [Fact]
        public void FindIrisFindsBothCircles()
        {
            Iriss finder = Finder();
            Bitmap eye = new Bitmap(EyePicture.Eye);
            int score = finder.getScore(ref eye);
            // The score from getScore is passed back in and must come out unchanged in the last
            // slot.
            int[] found = finder.findIris(ref eye, score);

            Assert.InRange(found[0], 37, 43);
            Assert.InRange(found[1], 317, 323);
            Assert.InRange(found[2], 237, 243);
            Assert.InRange(found[3], 116, 124);
            Assert.InRange(found[4], 317, 323);
            Assert.InRange(found[5], 237, 243);
            Assert.Equal(score, found[6]);
        }

        [Fact]
        public void FindIrisGivesZerosWithoutAnEyeOrOutsideTheScoreRange()
        {
            Iriss finder = Finder();
            Bitmap flat = new Bitmap(EyePicture.Flat);
            Bitmap eye = new Bitmap(EyePicture.Eye);

            Assert.Equal(0, finder.getScore(ref flat));
            // The flat picture gives zeros even with a score of 1000. A score of 10 is below
            // minQuality 20, so even the real eye gives zeros.
            Assert.Equal(new int[7], finder.findIris(ref flat, 1000));
            Assert.Equal(new int[7], finder.findIris(ref eye, 10));
        }

        [Fact]
        public void GetMaskBitMarksTheRingOnly()
        {
            Bitmap eye = new Bitmap(EyePicture.Eye);
            var mask = new Pelderio().getMaskBit(eye, 320, 240, 40, 320, 240, 120);

            Assert.Equal(640 * 480, mask.Count);
            // The index is y * 640 + x. The point (400, 240) is 80 px from the centre, inside the
            // ring between 40 and 120. The centre itself is pupil, (460, 240) lies 140 px out, and
            // the corner is skin.
            Assert.Equal(1, mask[240 * 640 + 400]);
            Assert.Equal(0, mask[240 * 640 + 320]);
            Assert.Equal(0, mask[240 * 640 + 460]);
            Assert.Equal(0, mask[10 * 640 + 10]);
        }

        [Fact]
        public void FromFile2GivesTheMaskedK7Image()
        {
            Pelderio device = new Pelderio();
            Bitmap k7 = device.fromfile2(new Bitmap(EyePicture.Eye), 320, 240, 40, 120);

            Assert.Equal(new Size(384, 288), k7.Size);
            // The zone starts at 128, 96; the ring keeps its (contrast-raised) grey.
            Assert.InRange(k7.GetPixel(400 - 128, 240 - 96).R, EyePicture.IrisGrey - 12, EyePicture.IrisGrey - 6);
            // The zone centre (192, 144) is pupil and comes out 0. Points outside the ring read
            // 128, for example (192, 2), which is 142 px above the centre.
            Assert.Equal(0, k7.GetPixel(192, 144).R);
            Assert.Equal(128, k7.GetPixel(0, 0).R);
            Assert.Equal(128, k7.GetPixel(383, 144).R);
            Assert.Equal(128, k7.GetPixel(192, 2).R);

            // A centre at x = 100 puts the 384-wide zone 92 px off the left edge, and fromfile2
            // then returns null.
            Assert.Null(device.fromfile2(new Bitmap(EyePicture.Eye), 100, 240, 40, 120));
        }
    }
}
