# Stand-in for the data augmentation program that the studio's augmentation dialogs (028) run:
# python augment.py <config.json>. The JSON is 028's AugmentationConfig: input_files, output_dir
# and augmentations, each a name ("modify-volume", "background-noise", "distance-simulation") with
# its params. Each augmentation makes its own copies of every input WAV file in output_dir, named
# <input name>_<augmentation name>_<copy>.wav, in the input's format and length. A line on stdout
# tells of each file; a failure ends with a message and exit code 1.
# With check_distortion a copy that would clip is scaled down to full scale; without it, it clips.
import json
import math
import os
import random
import sys
import wave


def read_wav(path):
    try:
        with wave.open(path, 'rb') as w:
            params = w.getparams()
            data = w.readframes(params.nframes)
    except (wave.Error, EOFError) as e:
        raise ValueError(f'{path} is not a PCM WAV file. {e}')
    width = params.sampwidth
    if width == 1:
        return params, [(b - 128) / 128 for b in data]
    full = 2 ** (8 * width - 1)
    return params, [int.from_bytes(data[i:i + width], 'little', signed=True) / full
                     for i in range(0, len(data), width)]


def write_wav(path, params, samples, check_distortion):
    peak = max((abs(x) for x in samples), default=0)
    if check_distortion and peak > 1:
        print(f'{os.path.basename(path)}: scaled by {1 / peak:.3f} to avoid clipping')
        samples = [x / peak for x in samples]
    width = params.sampwidth
    full = 2 ** (8 * width - 1)
    ints = [max(-full, min(full - 1, round(x * full))) for x in samples]
    if width == 1:
        data = bytes(v + 128 for v in ints)
    else:
        data = b''.join(v.to_bytes(width, 'little', signed=True) for v in ints)
    with wave.open(path, 'wb') as w:
        w.setparams(params)
        w.writeframes(data)
    print(f'Wrote {path}')


def rms(samples):
    return math.sqrt(sum(x * x for x in samples) / len(samples)) if samples else 0


def modify_volume(samples, params, p, rng):
    gain = 10 ** (p['db_gain'] / 20)
    yield [x * gain for x in samples]


def background_noise(samples, params, p, rng):
    # A background file chosen at random, looped from a random start and resampled to the input's
    # rate, mixed into every channel at an SNR drawn within snr_db +- tolerance_db.
    bg_params, bg = read_wav(rng.choice(p['background_files']))
    n = bg_params.nchannels
    bg = [sum(bg[i:i + n]) / n for i in range(0, len(bg), n)]
    channels = params.nchannels
    start = rng.randrange(len(bg))
    step = bg_params.framerate / params.framerate
    noise = [bg[(start + int(i // channels * step)) % len(bg)] for i in range(len(samples))]
    snr = rng.uniform(p['snr_db'] - p['tolerance_db'], p['snr_db'] + p['tolerance_db'])
    noise_rms = rms(noise)
    k = rms(samples) / (noise_rms * 10 ** (snr / 20)) if noise_rms else 0
    yield [x + k * y for x, y in zip(samples, noise)]


def distance_simulation(samples, params, p, rng):
    # The input counts as recorded at 1 m; at distance d the direct sound falls as 1/d. The room
    # effect adds a few fixed reflections that do not fall with distance. The copies' distances
    # are evenly spread: the centres of num_augmentations equal steps from min to max distance.
    if p['distribution_type'] != 'even':
        raise ValueError('unknown distribution_type ' + str(p['distribution_type']))
    channels = params.nchannels
    reflections = [0] * len(samples)
    if p['room_effect']:
        for delay_ms, gain in ((11, 0.2), (23, 0.15), (37, 0.1), (53, 0.07), (79, 0.05)):
            shift = int(params.framerate * delay_ms / 1000) * channels
            for i in range(shift, len(samples)):
                reflections[i] += gain * samples[i - shift]
    count = p['num_augmentations']
    for k in range(count):
        d = p['min_distance'] + (p['max_distance'] - p['min_distance']) * (k + 0.5) / count
        out = [x / d + r for x, r in zip(samples, reflections)]
        if p['min_rms'] is not None and rms(out) < p['min_rms']:
            print(f'Copy at {d:.2f} m skipped: its RMS is below {p["min_rms"]}')
            yield None
            continue
        print(f'Copy at {d:.2f} m')
        yield out


AUGMENTATIONS = {
    'modify-volume': modify_volume,
    'background-noise': background_noise,
    'distance-simulation': distance_simulation,
}


def main(config_path):
    with open(config_path, encoding='utf-8') as f:
        config = json.load(f)
    output_dir = config['output_dir']
    for augmentation in config['augmentations']:
        name, p = augmentation['name'], augmentation['params']
        if name not in AUGMENTATIONS:
            raise ValueError('unknown augmentation ' + name)
        rng = random.Random(p.get('random_seed'))
        for input_file in config['input_files']:
            params, samples = read_wav(input_file)
            stem = os.path.splitext(os.path.basename(input_file))[0]
            for copy, out in enumerate(AUGMENTATIONS[name](samples, params, p, rng), 1):
                if out is not None:
                    path = os.path.join(output_dir, f'{stem}_{name}_{copy}.wav')
                    write_wav(path, params, out, p['check_distortion'])


if __name__ == '__main__':
    if len(sys.argv) != 2:
        sys.exit('usage: augment.py <config.json>')
    # Each line reaches the studio's output window as it is written.
    sys.stdout.reconfigure(line_buffering=True)
    try:
        main(sys.argv[1])
    except Exception as e:
        sys.exit(f'Augmentation failed: {e}')
