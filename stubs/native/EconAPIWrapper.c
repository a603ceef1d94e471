/*
 * Stand-in for EconAPIWrapper, the e-con camera's native library, which can't
 * be had here. It is a plain stand-in camera, not a driver: the "camera"
 * shows the 640 x 480 24-bit BMP that the environment variable STANDIN_CAMERA
 * names, sent as packed 4:2:2 YUV (Y0 U Y1 V, U = V = 128) about 30 times a
 * second to the callback. Exports: setCallback, BISL_Is_Device_Connected,
 * BISL_Initialize_Device, BISL_Deinitialize_Device, BISL_Start_Preview,
 * BISL_Stop_Preview, BISL_Set_IRLED.
 */
#define _DEFAULT_SOURCE
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define W 640
#define H 480
#define FRAME_LEN (W * H * 2)

typedef void (*frame_callback)(unsigned char *buffer, int length);

static unsigned char frame[FRAME_LEN];
static int loaded;
static unsigned int last_handle;
static frame_callback callback;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t sender;
static int have_sender;
static volatile unsigned int generation;   /* changed by every Start and Stop */
static int led_on, led_freq, led_duty;

static unsigned int le32(const unsigned char *p)
{
    return p[0] | p[1] << 8 | p[2] << 16 | (unsigned int)p[3] << 24;
}

/*
 * Reads the STANDIN_CAMERA picture. With out == NULL it only checks it;
 * otherwise it fills out with the YUV frame. Returns 0 on success.
 */
static int read_picture(unsigned char *out)
{
    const char *path = getenv("STANDIN_CAMERA");
    unsigned char head[54], row[W * 3];
    int ok = -1, y, x;
    FILE *f;

    if (path == NULL || (f = fopen(path, "rb")) == NULL)
    {
        return -1;
    }
    if (fread(head, 1, sizeof(head), f) == sizeof(head) && head[0] == 'B' && head[1] == 'M')
    {
        long offset = le32(head + 10);
        int width = (int)le32(head + 18);
        int height = (int)le32(head + 22);
        int bpp = head[28] | head[29] << 8;
        long stride = (W * 3 + 3) & ~3;
        if (le32(head + 14) >= 40 && width == W && (height == H || height == -H)
            && bpp == 24 && le32(head + 30) == 0
            && fseek(f, 0, SEEK_END) == 0 && ftell(f) >= offset + stride * H)
        {
            ok = 0;
            for (y = 0; out != NULL && y < H && ok == 0; y++)
            {
                long fy = height > 0 ? H - 1 - y : y;   /* positive height: bottom-up */
                if (fseek(f, offset + fy * stride, SEEK_SET) != 0
                    || fread(row, 1, sizeof(row), f) != sizeof(row))
                {
                    ok = -1;
                    break;
                }
                for (x = 0; x < W; x++)
                {
                    const unsigned char *p = row + x * 3;   /* B, G, R */
                    unsigned char *q = out + (y * W + x) * 2;
                    q[0] = (unsigned char)(0.299 * p[2] + 0.587 * p[1] + 0.114 * p[0] + 0.5);
                    q[1] = 128;   /* U for even x, V for odd x */
                }
            }
        }
    }
    fclose(f);
    return ok;
}

static void *send_frames(void *arg)
{
    unsigned int mine = (unsigned int)(size_t)arg;
    for (;;)
    {
        pthread_mutex_lock(&lock);
        frame_callback cb = generation == mine ? callback : NULL;
        pthread_mutex_unlock(&lock);
        if (cb == NULL)
        {
            break;
        }
        cb(frame, FRAME_LEN);
        usleep(33000);
    }
    return NULL;
}

/* Stops the sender. From the sender thread itself (i.e. inside the callback)
   it only detaches; from any other thread it waits for the sender to end. */
static void stop_sending(void)
{
    pthread_t t;
    int had;

    pthread_mutex_lock(&lock);
    generation++;
    had = have_sender;
    t = sender;
    have_sender = 0;
    pthread_mutex_unlock(&lock);
    if (had)
    {
        if (pthread_equal(t, pthread_self()))
        {
            pthread_detach(t);
        }
        else
        {
            pthread_join(t, NULL);
        }
    }
}

void setCallback(frame_callback cb)
{
    pthread_mutex_lock(&lock);
    callback = cb;
    pthread_mutex_unlock(&lock);
}

int BISL_Is_Device_Connected(void)
{
    return read_picture(NULL) == 0 ? 0 : -1;
}

unsigned int BISL_Initialize_Device(void)
{
    if (read_picture(frame) != 0)
    {
        return 0;
    }
    pthread_mutex_lock(&lock);
    loaded = 1;
    last_handle += 256;
    unsigned int handle = last_handle;
    pthread_mutex_unlock(&lock);
    return handle;
}

int BISL_Deinitialize_Device(unsigned int device_handler)
{
    (void)device_handler;
    stop_sending();
    pthread_mutex_lock(&lock);
    loaded = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

int BISL_Start_Preview(unsigned int device_handler)
{
    int rc = 0;

    (void)device_handler;
    pthread_mutex_lock(&lock);
    if (!loaded || callback == NULL)
    {
        rc = -1;
    }
    else if (!have_sender)
    {
        generation++;
        if (pthread_create(&sender, NULL, send_frames, (void *)(size_t)generation) == 0)
        {
            have_sender = 1;
        }
        else
        {
            rc = -2;
        }
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

int BISL_Set_IRLED(unsigned int device_handler, int ONOFF, int Freq, int duty_Cycle)
{
    (void)device_handler;
    led_on = ONOFF;
    led_freq = Freq;
    led_duty = duty_Cycle;
    return 0;
}

int BISL_Stop_Preview(unsigned int device_handler)
{
    (void)device_handler;
    stop_sending();
    return 0;
}
