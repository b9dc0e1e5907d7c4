/* Stand-in for the device behind the native API: the X-ray spectrometer and the microscope's imaging,
   simulated in memory. Every function returns a ReturnCodes value (0 = Success). */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { SUCCESS = 0, IN_EXECUTION = -1, WRONG_PARAMETER = -2, BUFFER_EMPTY = -3, BUFFER_INSUFFICIENT = -11,
       NOT_CONNECTED = -22, NO_SERVER = -29, FILE_NOT_EXIST = -102 };
#define CLIENTS 64
#define CHECK(client) if (client < 1 || client > CLIENTS || !open_clients[client]) return NOT_CONNECTED;
#define CHECK_SPU(client, spu) CHECK(client) if (spu != 1) return WRONG_PARAMETER;

#pragma pack(push, 1)
typedef struct { int y, x_start, x_count; } Row;
typedef struct {
    unsigned char id_length; char id[25]; int version, size; double date_time; int channel_count, channel_offset;
    double calibration_abs, calibration_lin, sigma_abs, sigma_lin; int real_time, life_time, channel_buffer[4096];
} Spectrum;
#pragma pack(pop)
typedef struct { int magnification; double pixel_size_x, pixel_size_y, high_voltage, working_distance; } ImageInfo;

/* The spectrometer: energies in keV, pulse rate in counts per second. */
enum { MAX_ENERGY, PULSE_RATE, DEAD_TIME, CALIBRATION_ABS, CALIBRATION_LIN, SIGMA_ABS, SIGMA_LIN, PARAMS };
static const double values[PARAMS] = { 40, 20000, 0.1, -0.01, 0.01, 0.0007, 0.00039 };

static int open_clients[CLIENTS + 1];
static int width = 64, height = 48, dwell_time = 10, channels[3] = { 0, 1, 0 }, beam_x, beam_y;
static int map_width, map_height, map_pixel_time, map_real_time;
static double started, length, stopped = -1;
static Spectrum read_spectrum, *segment_spectra;
static int segments;

int QueryServers(char *text, int size) { snprintf(text, size, "localhost"); return SUCCESS; }

int OpenClient(const char *server, const char *user, const char *password, int start_new, int show_gui, int *client)
{
    if (strcmp(server, "localhost")) return NO_SERVER;
    for (*client = 1; *client <= CLIENTS; ++*client)
        if (!open_clients[*client]) return open_clients[*client] = 1, SUCCESS;
    return IN_EXECUTION;
}

int CloseClient(int client) { CHECK(client) open_clients[client] = 0; return SUCCESS; }
int TestConnection(int client) { CHECK(client) return SUCCESS; }
int GetDetectorType(int client, char *text, int size) { CHECK(client) snprintf(text, size, "SDD"); return SUCCESS; }

int ImageGetConfiguration(int client, int *w, int *h, int *dwell, int *channel1, int *channel2)
{
    CHECK(client)
    *w = width, *h = height, *dwell = dwell_time, *channel1 = channels[1], *channel2 = channels[2];
    return SUCCESS;
}

int ImageSetConfiguration(int client, int w, int h, int dwell, int channel1, int channel2)
{
    CHECK(client)
    if (w <= 0 || h <= 0) return WRONG_PARAMETER;
    width = w, height = h, dwell_time = dwell, channels[1] = channel1, channels[2] = channel2;
    return SUCCESS;
}

int ImageSetPoint(int client, int x, int y)
{
    CHECK(client)
    if (x < 0 || y < 0 || x >= width || y >= height) return WRONG_PARAMETER;
    beam_x = x, beam_y = y;
    return SUCCESS;
}

static int pattern(int channel, int x, int y) { return (channel * 60 + x * 3 + y * 5) % 200; }

int ImageAcquireImage(int client, int channel, int show_progress, unsigned char *bmp, int *length, ImageInfo *info)
{
    CHECK(client)
    if (channel < 1 || channel > 2 || !channels[channel]) return WRONG_PARAMETER;
    int stride = (width * 3 + 3) & ~3, size = 54 + stride * height, header[] = { size, 0, 54, 40, width, height, 1 | 24 << 16 };
    if (size > *length) return *length = size, BUFFER_INSUFFICIENT;
    memset(bmp, 0, size);
    memcpy(bmp, "BM", 2), memcpy(bmp + 2, header, sizeof header);
    for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++) {
            unsigned char *pixel = bmp + 54 + (height - 1 - y) * stride + x * 3;
            int beam = x == beam_x && y == beam_y;
            pixel[0] = pixel[1] = beam ? 0 : pattern(channel, x, y), pixel[2] = beam ? 255 : pixel[0];
        }
    *length = size;
    *info = (ImageInfo){ 1000, 120.0 / width, 90.0 / height, 20, 10 };
    return SUCCESS;
}

int HyMapStart(int client, int spu, int pixel_time, int real_time)
{
    CHECK_SPU(client, spu)
    map_width = width, map_height = height, map_pixel_time = pixel_time, map_real_time = real_time;
    return SUCCESS;
}

int HyMapStop(int client, int wait_for_frame_end) { CHECK(client) return map_width ? SUCCESS : IN_EXECUTION; }

int HyMapSaveToFile(int client, const char *file_name)
{
    CHECK(client)
    if (!map_width) return IN_EXECUTION;
    FILE *file = fopen(file_name, "w");
    if (!file) return FILE_NOT_EXIST;
    fprintf(file, "%d %d %d %d\n", map_width, map_height, map_pixel_time, map_real_time);
    for (int y = 0; y < map_height; y++)
        for (int x = 0; x < map_width; x++)
            fprintf(file, "%.0f%c", values[PULSE_RATE] * map_pixel_time / 1e6 * pattern(1, x, y), x + 1 < map_width ? ' ' : '\n');
    fclose(file);
    return SUCCESS;
}

/* The Mn K-alpha peak over a background, counts in proportion to the live time and pixels. */
static void measure(Spectrum *spectrum, double real_time, double pixels)
{
    static double shape[4096];
    double sum = 0, total = 0, live_time = real_time * (1 - values[DEAD_TIME]), variance = values[SIGMA_ABS] + 5.898 * values[SIGMA_LIN];
    *spectrum = (Spectrum){ .channel_count = values[MAX_ENERGY] / values[CALIBRATION_LIN], .calibration_abs = values[CALIBRATION_ABS],
        .calibration_lin = values[CALIBRATION_LIN], .sigma_abs = values[SIGMA_ABS], .sigma_lin = values[SIGMA_LIN],
        .real_time = lround(real_time), .life_time = lround(live_time) };
    for (int i = 0; i < spectrum->channel_count; i++) {
        double energy = values[CALIBRATION_ABS] + values[CALIBRATION_LIN] * i - 5.898;
        sum += shape[i] = 0.002 + exp(-energy * energy / (2 * variance));
    }
    for (int i = 0, given = 0; i < spectrum->channel_count; given += spectrum->channel_buffer[i++])
        spectrum->channel_buffer[i] = lround(values[PULSE_RATE] * live_time / 1000 * pixels * (total += shape[i] / sum)) - given;
}

static double now(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec * 1e3 + t.tv_nsec / 1e6; }
static double measured(void) { return fmin((stopped >= 0 ? stopped : now()) - started, length); }

int StartSpectrumMeasurement(int client, int spu, int real_time)
{
    CHECK_SPU(client, spu)
    started = now(), length = real_time, stopped = -1;
    return SUCCESS;
}

int StartSpectrumLifeTimeMeasurement(int client, int spu, int live_time)
{
    return StartSpectrumMeasurement(client, spu, lround(live_time / (1 - values[DEAD_TIME])));
}

int GetSpectrumMeasureState(int client, int spu, int *running, double *state, double *pulse_rate)
{
    CHECK_SPU(client, spu)
    *running = stopped < 0 && measured() < length;
    *state = length > 0 ? 100 * measured() / length : 100;
    *pulse_rate = *running ? values[PULSE_RATE] : 0;
    return SUCCESS;
}

int StopSpectrumMeasurement(int client, int spu) { CHECK_SPU(client, spu) if (stopped < 0) stopped = started + measured(); return SUCCESS; }
int ReadSpectrum(int client, int spu) { CHECK_SPU(client, spu) measure(&read_spectrum, measured(), 1); return SUCCESS; }

int GetSpectrum(int client, int index, Spectrum *spectrum)
{
    CHECK(client)
    if (index != 1 || !read_spectrum.channel_count) return BUFFER_EMPTY;
    *spectrum = read_spectrum;
    return SUCCESS;
}

int StartPointListMeasurement(int client, int spu, int segment_count, const Row *rows, int row_count, int time)
{
    CHECK_SPU(client, spu)
    if (segment_count < 1 || segment_count > row_count) return WRONG_PARAMETER;
    segment_spectra = realloc(segment_spectra, segment_count * sizeof(Spectrum));
    for (segments = 0; segments < segment_count; segments++)
        measure(&segment_spectra[segments], time, rows[segments].x_count);
    return SUCCESS;
}

int GetPointListSpectrum(int client, int index, Spectrum *spectrum)
{
    CHECK(client)
    if (index < 0 || index >= segments) return WRONG_PARAMETER;
    *spectrum = segment_spectra[index];
    return SUCCESS;
}
