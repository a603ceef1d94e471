/*
 * Stand-in for libPelderioApiDll, the scanner maker's native library, which
 * can't be had here. It exports the three functions the SDK calls: CirIris
 * (pupil and iris circles in a grey picture), BioQuality (a 0..100 figure for
 * the iris ring) and ImageToJ2k (grey picture to a JPEG 2000 file, OpenJPEG).
 * It is not the maker's engine: the eye finding is a plain dark-disc and
 * radial-edge method, good enough for clean test pictures only.
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include <openjpeg.h>

#define PI 3.14159265358979323846
#define NRAYS 38   /* 19 rays on each side, every 5 degrees within +-45 */

static int result[7];

/* A ray from the pupil centre (x, y) in direction (dx, dy). */
typedef struct
{
    const unsigned char *g;
    int w, h;
    double x, y, dx, dy;
} Ray;

/* Grey at distance r along the ray, or -1 outside the picture. */
static int at(const Ray *ray, double r)
{
    int ix = (int)floor(ray->x + ray->dx * r + 0.5);
    int iy = (int)floor(ray->y + ray->dy * r + 0.5);
    if (ix < 0 || iy < 0 || ix >= ray->w || iy >= ray->h)
    {
        return -1;
    }
    return ray->g[(size_t)iy * ray->w + ix];
}

/* Sum of three samples around distance r (smoothing), or -1 outside. */
static int at3(const Ray *ray, double r)
{
    int a = at(ray, r - 1), b = at(ray, r), c = at(ray, r + 1);
    return (a < 0 || b < 0 || c < 0) ? -1 : a + b + c;
}

static int cmp_int(const void *a, const void *b)
{
    return *(const int *)a - *(const int *)b;
}

/* Returns a static int[7]: centre x, centre y, pupil radius, iris radius,
   score 0..99, focus (edge sharpness, > 400 is sharp), 0. All 0: no eye. */
int *CirIris(unsigned char *gray, int width, int height)
{
    int hits[NRAYS], nhits = 0, r;
    double mean = 0, sx = 0, sy = 0, sxx = 0, syy = 0, step = 0, focus = 0;
    long count = 0, i, n = (long)width * height;
    int lo = 255;

    memset(result, 0, sizeof(result));
    if (gray == NULL || width < 16 || height < 16)
    {
        return result;
    }
    for (i = 0; i < n; i++)
    {
        mean += gray[i];
        lo = gray[i] < lo ? gray[i] : lo;
    }
    mean /= n;
    if (mean - lo < 30)
    {
        return result;   /* flat or low-contrast picture: no eye */
    }

    /* The pupil: the darkest pixels, taken as one disc. */
    int thr = lo + (int)(0.25 * (mean - lo));
    for (i = 0; i < n; i++)
    {
        if (gray[i] <= thr)
        {
            double x = i % width, y = i / width;
            count++;
            sx += x;
            sy += y;
            sxx += x * x;
            syy += y * y;
        }
    }
    if (count < 20 || count > n / 4)
    {
        return result;
    }
    double cx = sx / count, cy = sy / count;
    double pr = sqrt(count / PI);
    double rx = 2 * sqrt(fmax(sxx / count - cx * cx, 0));
    double ry = 2 * sqrt(fmax(syy / count - cy * cy, 0));
    double roundness = fmin(pr, fmin(rx, ry)) / fmax(pr, fmax(rx, ry));
    if (roundness < 0.5)
    {
        return result;   /* dark pixels scattered, not one disc */
    }

    /* Radial scans left and right: the pupil edge's sharpest one-pixel step,
       then the iris edge as the strongest step up beyond 1.3 pupil radii. */
    for (i = 0; i < NRAYS; i++)
    {
        double a = (-45 + 5 * (i % 19)) * PI / 180 + (i < 19 ? 0 : PI);
        Ray ray = { gray, width, height, cx, cy, cos(a), sin(a) };
        int edge = 0, best = 0, bestr = 0;
        for (r = (int)(pr / 2); r < pr * 1.5 + 3; r++)
        {
            int g0 = at(&ray, r), g1 = at(&ray, r + 1);
            if (g0 >= 0 && g1 >= 0 && g1 - g0 > edge)
            {
                edge = g1 - g0;
            }
        }
        focus += edge;
        for (r = (int)(pr * 1.3) + 3; r < pr * 6; r++)
        {
            int g0 = at3(&ray, r - 2), g1 = at3(&ray, r + 2);
            if (g0 < 0 || g1 < 0)
            {
                break;
            }
            if (g1 - g0 > best)
            {
                best = g1 - g0;
                bestr = r;
            }
        }
        if (best >= 30)   /* a step of at least 10 grey levels */
        {
            hits[nhits++] = bestr;
            step += best / 3.0;
        }
    }
    if (nhits < NRAYS / 4)
    {
        return result;   /* no iris boundary found */
    }
    qsort(hits, nhits, sizeof(int), cmp_int);
    int ir = hits[nhits / 2];
    step /= nhits;

    double score = 99 * roundness * fmin(step / 40, 1) * nhits / NRAYS;
    result[0] = (int)(cx + 0.5);
    result[1] = (int)(cy + 0.5);
    result[2] = (int)(pr + 0.5);
    result[3] = ir;
    result[4] = (int)fmin(score + 0.5, 99);
    result[5] = (int)(10 * focus / NRAYS + 0.5);
    return result;
}

/* Mean of the iris ring's contrast against the pupil disc and its sharpness
   (mean gradient), each 0..100. No width is passed: the frames are 640 x 480. */
double BioQuality(unsigned char *gray, int x0, int y0, int radius, int sradius)
{
    const int w = 640, h = 480;
    double ring = 0, pupil = 0, grad = 0;
    long nring = 0, npupil = 0;
    int x, y;

    if (gray == NULL || sradius < 0 || radius <= sradius)
    {
        return 0;
    }
    for (y = y0 - radius; y <= y0 + radius; y++)
    {
        for (x = x0 - radius; x <= x0 + radius; x++)
        {
            long d2 = (long)(x - x0) * (x - x0) + (long)(y - y0) * (y - y0);
            if (x < 1 || y < 1 || x >= w - 1 || y >= h - 1 || d2 > (long)radius * radius)
            {
                continue;
            }
            const unsigned char *p = gray + (size_t)y * w + x;
            if (d2 < (long)sradius * sradius)
            {
                pupil += *p;
                npupil++;
            }
            else
            {
                ring += *p;
                grad += abs(p[1] - p[-1]) + abs(p[w] - p[-w]);
                nring++;
            }
        }
    }
    if (nring == 0)
    {
        return 0;
    }
    ring /= nring;
    pupil = npupil > 0 ? pupil / npupil : 0;
    double contrast = fmin(fmax((ring - pupil) * 100 / 128, 0), 100);
    double sharp = fmin(grad / nring * 5, 100);
    return (contrast + sharp) / 2;
}

/* pixels: one ARGB int per pixel, grey in every channel; name and depth are
   not used. Writes a 1-component JP2 at ratio cmp. Returns 0 on success. */
int ImageToJ2k(int *pixels, const char *name, const char *path, const char *cmp,
               int width, int height, int depth)
{
    opj_cparameters_t par;
    opj_image_cmptparm_t cp;
    opj_codec_t *codec;
    opj_stream_t *stream = NULL;
    opj_image_t *image;
    int ok = 0, i;

    (void)name;
    (void)depth;
    if (pixels == NULL || path == NULL || width <= 0 || height <= 0)
    {
        return 1;
    }
    memset(&cp, 0, sizeof(cp));
    cp.dx = cp.dy = 1;
    cp.w = width;
    cp.h = height;
    cp.prec = 8;
    image = opj_image_create(1, &cp, OPJ_CLRSPC_GRAY);
    if (image == NULL)
    {
        return 2;
    }
    image->x1 = width;
    image->y1 = height;
    for (i = 0; i < width * height; i++)
    {
        image->comps[0].data[i] = pixels[i] & 0xFF;
    }

    opj_set_default_encoder_parameters(&par);
    double rate = cmp != NULL ? atof(cmp) : 0;
    par.tcp_numlayers = 1;
    par.tcp_rates[0] = rate > 1 ? (float)rate : 0;   /* 0 = lossless */
    par.cp_disto_alloc = 1;
    par.irreversible = rate > 1;
    while (par.numresolution > 1 && (1 << (par.numresolution - 1)) > (width < height ? width : height))
    {
        par.numresolution--;
    }

    codec = opj_create_compress(OPJ_CODEC_JP2);   /* both calls below accept NULL */
    if (opj_setup_encoder(codec, &par, image)
        && (stream = opj_stream_create_default_file_stream(path, OPJ_FALSE)) != NULL)
    {
        ok = opj_start_compress(codec, image, stream)
            && opj_encode(codec, stream)
            && opj_end_compress(codec, stream);
        opj_stream_destroy(stream);
    }
    opj_destroy_codec(codec);
    opj_image_destroy(image);
    return ok ? 0 : 3;
}
