/* Stand-in for the native array runtime, which can't be had here: a plain array struct and the exports
   that Module1 calls, plus mxCreateSparseNumericMatrix_730_proxy for the tests and the example. */
#include <stdlib.h>

typedef struct { int classid, complex; size_t m, n, nzmax; void *pr, *pi; size_t *ir, *jc; } mxArray;

static mxArray *create(size_t m, size_t n, size_t count, int classid, int complexity)
{
    static const size_t sizes[16] = { 0, 0, 0, 1, 2, 0, 8, 4, 1, 1, 2, 2, 4, 4, 8, 8 };
    mxArray *pa = calloc(1, sizeof *pa);
    size_t size = classid >= 0 && classid < 16 ? sizes[classid] : 0;
    pa->classid = classid; pa->complex = complexity != 0; pa->m = m; pa->n = n;
    pa->pr = calloc(count, size);
    if (complexity) pa->pi = calloc(count, size);
    return pa;
}

mxArray *mxCreateNumericMatrix_730_proxy(size_t m, size_t n, int classid, int complexity) { return create(m, n, m * n, classid, complexity); }

mxArray *mxCreateSparseNumericMatrix_730_proxy(size_t m, size_t n, size_t nzmax, int classid, int complexity)
{
    mxArray *pa = create(m, n, nzmax, classid, complexity);
    pa->nzmax = nzmax; pa->ir = calloc(nzmax, sizeof(size_t)); pa->jc = calloc(n + 1, sizeof(size_t));
    return pa;
}

int mxGetClassID_proxy(mxArray *pa) { return pa->classid; }
unsigned char mxIsLogical_proxy(mxArray *pa) { return pa->classid == 3; }
unsigned char mxIsComplex_proxy(mxArray *pa) { return pa->complex; }
void *mxGetData_proxy(mxArray *pa) { return pa->pr; }
void *mxGetImagData_proxy(mxArray *pa) { return pa->pi; }
void mxSetData_proxy(mxArray *pa, void *data) { pa->pr = data; }
void mxSetImagData_proxy(mxArray *pa, void *data) { pa->pi = data; }
void mxFree_proxy(void *ptr) { free(ptr); }
void *mxRealloc_proxy(void *ptr, size_t size) { return realloc(ptr, size); }
size_t mxGetM_proxy(mxArray *pa) { return pa->m; }
size_t mxGetN_proxy(mxArray *pa) { return pa->n; }
size_t *mxGetIr_730_proxy(mxArray *pa) { return pa->ir; }
size_t *mxGetJc_730_proxy(mxArray *pa) { return pa->jc; }
void mxSetIr_730_proxy(mxArray *pa, size_t *ir) { pa->ir = ir; }
size_t mxGetNzmax_730_proxy(mxArray *pa) { return pa->nzmax; }
void mxSetNzmax_730_proxy(mxArray *pa, size_t nzmax) { pa->nzmax = nzmax; }
