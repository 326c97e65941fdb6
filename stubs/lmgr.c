/* Stand-in for the native licence-manager client (liblmgr.so), which can't be had here: it reaches no licence server, so every checkout is refused. */
#include <stdlib.h>
#include <string.h>

#define SERVER_ATTRIBUTE 56
#define CANNOT_CONNECT -15
#define NO_SERVER -1

struct job {
    int error;      /* first int: what lc_err_info hands back */
    char *server;   /* the licence-server setting, port@host */
};

static int managers_open;

int ELSC_create_managers(void)
{
    managers_open = 1;
    return 1;
}

int ELS_close_managers(void)
{
    int was_open = managers_open;
    managers_open = 0;
    return was_open;
}

int lc_new_job(void *vendor_code, struct job **job)
{
    (void)vendor_code;
    *job = calloc(1, sizeof(struct job));
    return 0;
}

int lc_set_attr(struct job *job, int attribute, const char *value)
{
    if (attribute == SERVER_ATTRIBUTE) {
        free(job->server);
        job->server = value ? strdup(value) : NULL;
    }
    return 0;
}

int lc_checkout(struct job *job, const char *feature, const char *version, int count, int flags,
                void *vendor_code, int duplicate_group)
{
    (void)feature; (void)version; (void)count; (void)flags; (void)vendor_code; (void)duplicate_group;
    job->error = job->server ? CANNOT_CONNECT : NO_SERVER;
    return job->error;
}

int *lc_err_info(struct job *job)
{
    return &job->error;
}

void lc_checkin(struct job *job, const char *feature, int flags)
{
    (void)job; (void)feature; (void)flags;
}

void lc_free_job(struct job *job)
{
    free(job->server);
    free(job);
}
